/*
 * Contract for creating refresh tokens and for exchanging an existing one, together with the
 * caller's IP address, for a new authentication response.
 */
using ObsaVex.DBModels;
using ObsaVex.ViewModels;

namespace ObsaVex.IService
{
    public interface IRefreshTokenService : IGenericService<RefreshToken, long>
    {
        RefreshToken GenerateRefreshToken(string ipAddress);
        Task<AuthenticationResponse> RefreshToken(string existingRefreshToken, string ipAddress);
        void Add(AddRefreshToken addRefreshtoken);
    }
}
