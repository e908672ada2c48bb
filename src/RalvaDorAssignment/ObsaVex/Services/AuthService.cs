/*
 * Holds the user of the current request, validated by the JWT service from a Bearer token in the
 * Authorization header; controllers check CurrentUser before protected actions.
 */
using Microsoft.AspNetCore.Http;
using ObsaVex.IService;
using ObsaVex.ViewModels;

namespace ObsaVex.Services
{
    public class AuthService : IAuthService
    {
        private readonly IJwtService _jwtService;

        public AuthService(IJwtService jwtService)
        {
            _jwtService = jwtService;
        }

        public UserTokenModel? CurrentUser { get; set; }
        public long CurrentUserId { get; set; }

        /// <summary>
        /// Setting the current user from the request's Bearer token
        /// </summary>
        public void AuthorizeAsync(HttpContext context)
        {
            // A missing header gives an empty string and sets nothing; if validation gives null,
            // CurrentUser is null and CurrentUserId is 0.
            string header = context.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer "))
            {
                CurrentUser = _jwtService.ValidateJwtToken(header.Substring("Bearer ".Length));
                CurrentUserId = CurrentUser?.Id ?? 0;
            }
        }
    }
}
