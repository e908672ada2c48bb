/*
 * Exposes a settable CurrentUser and CurrentUserId, and an AuthorizeAsync that JwtMiddleware calls
 * with the HttpContext of each request passing through it.
 */
using Microsoft.AspNetCore.Http;
using ObsaVex.ViewModels;
using ObsaVex.DBModels;

namespace ObsaVex.IService
{
    public interface IAuthService
    {
        UserTokenModel? CurrentUser { get; set; }
        long CurrentUserId { get; set; }
        void AuthorizeAsync(HttpContext context);
    }
}
