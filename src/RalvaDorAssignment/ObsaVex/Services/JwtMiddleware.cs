/*
 * Runs IAuthService.AuthorizeAsync on each request's HttpContext, then hands the request to next
 * once that void call returns, whatever it decided.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using ObsaVex.IService;
using System.Threading.Tasks;

namespace ObsaVex.Services
{
    public class JwtMiddleware : IMiddleware
    {
        private readonly IAuthService _authService;

        public JwtMiddleware(IAuthService authService)
        {
            _authService = authService;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            _authService.AuthorizeAsync(context);
            await next(context);
        }
    }
}
