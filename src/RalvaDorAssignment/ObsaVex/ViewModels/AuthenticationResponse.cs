/*
 * Carries what sign-in and refresh send back: the token's user, the refresh token and the JWT, all
 * set once in the constructor.
 */
namespace ObsaVex.ViewModels
{
    /// <summary>
    /// The answer of sign-in and refresh
    /// </summary>
    public class AuthenticationResponse
    {
        public AuthenticationResponse(UserTokenModel user, string refreshToken, string jwtToken)
        {
            User = user;
            RefreshToken = refreshToken;
            JwtToken = jwtToken;
        }

        public UserTokenModel User { get; }
        public string RefreshToken { get; }
        public string JwtToken { get; }
    }
}
