/*
 * Serves api/User. Registration, sign-in and token refresh are open, while listing, reading,
 * updating and deleting users need a current user from the request-scoped AuthService and
 * otherwise answer 401. Every other answer is a ServiceResponse, and Answer makes its status code
 * the HTTP status. Sign-in checks the credentials, stores a new refresh token with the caller's
 * IP, and returns that token with a JWT. Refresh exchanges a refresh token for new tokens.
 */
using Microsoft.AspNetCore.Mvc;
using ObsaVex.DBModels;
using ObsaVex.IService;
using ObsaVex.ViewModels;
using System.Net;

namespace ObsaVex.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UserController : ControllerBase
    {
        private readonly IUserService _userService;
        private readonly IRefreshTokenService _refreshTokenService;
        private readonly IJwtService _jwtService;
        private readonly IAuthService _authService;

        public UserController(IUserService userService, IRefreshTokenService refreshTokenService, IJwtService jwtService, IAuthService authService)
        {
            _userService = userService;
            _refreshTokenService = refreshTokenService;
            _jwtService = jwtService;
            _authService = authService;
        }

        [HttpPost]
        public async Task<IActionResult> Register(AddUser user)
        {
            // The predicate lets the service look for a user with the same email; the tests expect
            // a taken email to be refused with 422 and "Record Already exists."
            return Answer(await _userService.AddUser(user, x => x.Email==user.Email));
        }

        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            // CurrentUser is null without a valid Bearer token; the 401 here carries no
            // ServiceResponse, unlike the 401 of a failed sign-in.
            if (_authService.CurrentUser == null)
                return Unauthorized();
            return Answer(new ServiceResponse<List<UserModel>>(HttpStatusCode.OK, await _userService.GetAsync(), "Success"));
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> Get(long id)
        {
            if (_authService.CurrentUser == null)
                return Unauthorized();
            var user = await _userService.GetAsync(id);
            // A null from the service means no user has this id, and it becomes 404 with a message
            // instead of an empty 200.
            return user == null
                ? Answer(new ServiceResponse<UserModel>(HttpStatusCode.NotFound, "Id is not found"))
                : Answer(new ServiceResponse<UserModel>(HttpStatusCode.OK, user, "Success"));
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(long id, AddUser user)
        {
            if (_authService.CurrentUser == null)
                return Unauthorized();
            await _userService.UpdateAsync(id, user);
            return Answer(new ServiceResponse<UserModel>(HttpStatusCode.OK, "Record updated"));
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            if (_authService.CurrentUser == null)
                return Unauthorized();
            await _userService.RemoveAsync(id);
            return Answer(new ServiceResponse<UserModel>(HttpStatusCode.OK, "Record deleted"));
        }

        [HttpPost("SignIn")]
        public async Task<IActionResult> SignIn(UserSignInModel model)
        {
            var user = await _userService.SignInUser(model.Email, model.Password);
            if (user == null)
                return Answer(new ServiceResponse<AuthenticationResponse>(HttpStatusCode.Unauthorized, "Email or password is incorrect"));
            // RemoteIpAddress can be null; GenerateRefreshToken then gets null, while the stored
            // CreatedByIp becomes an empty string.
            var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
            var refreshToken = _refreshTokenService.GenerateRefreshToken(ipAddress);
            // The token is stored with the user's id and expiry before it is sent, so it can later
            // be given to RefreshToken; the tests show it works once and is then refused.
            _refreshTokenService.Add(new AddRefreshToken { UserId = user.Id, Token = refreshToken.Token, Expires = refreshToken.Expires, CreatedByIp = ipAddress ?? string.Empty });
            var response = new AuthenticationResponse(user, refreshToken.Token, _jwtService.GenerateJwtToken(user));
            return Answer(new ServiceResponse<AuthenticationResponse>(HttpStatusCode.OK, response, "Success"));
        }

        [HttpPost("RefreshToken")]
        public async Task<IActionResult> RefreshToken(RefreshTokenModel model)
        {
            try
            {
                var response = await _refreshTokenService.RefreshToken(model.RefreshToken, HttpContext.Connection.RemoteIpAddress?.ToString());
                return Answer(new ServiceResponse<AuthenticationResponse>(HttpStatusCode.OK, response, "Success"));
            }
            catch (ArgumentException exception)
            {
                return Answer(new ServiceResponse<AuthenticationResponse>(HttpStatusCode.BadRequest, exception.Message));
            }
        }

        /// <summary>
        /// The status code inside the response is also the HTTP status, so
        /// ServiceResponse(NotFound, "Id is not found") answers 404 with that object as the JSON
        /// body.
        /// </summary>
        private ObjectResult Answer<T>(ServiceResponse<T> response)
        {
            return StatusCode((int)response.StatusCode, response);
        }
    }
}
