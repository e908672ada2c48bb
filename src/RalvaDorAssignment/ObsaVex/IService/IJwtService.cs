/*
 * Turns a UserTokenModel into a JWT string, and a JWT string back into a UserTokenModel or null.
 */
using ObsaVex.ViewModels;

namespace ObsaVex.IService
{
    public interface IJwtService
    {
        string GenerateJwtToken(UserTokenModel user);
        UserTokenModel? ValidateJwtToken(string token);
    }
}
