/*
 * Issues and checks HMAC-SHA256-signed JWTs carrying a user's id, email and roleId claims, with
 * SecretKey from IConfigManager as the shared key for both directions. GenerateJwtToken writes a
 * compact token valid for 500 minutes. ValidateJwtToken checks signature and lifetime and rebuilds
 * a UserTokenModel from the three claims, returning null instead of throwing on any failure. Both
 * methods derive the key from the same SecretKey, so changing it makes every earlier token fail
 * validation.
 */
using Microsoft.IdentityModel.Tokens;
using ObsaVex.IService;
using ObsaVex.Utilities;
using ObsaVex.ViewModels;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace ObsaVex.Services
{
    public class JwtService : IJwtService
    {
        private readonly IConfigManager _configuration;

        public JwtService(IConfigManager configuration)
        {
            _configuration = configuration;
        }
        public string GenerateJwtToken(UserTokenModel user)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // ASCII encoding turns any non-ASCII character of SecretKey into a '?' byte, so the
            // signing key is those bytes, identical to the ones ValidateJwtToken builds.
            var key = Encoding.ASCII.GetBytes(_configuration.SecretKey);
            // Expires is 500 minutes after issue; a token issued at 10:00 UTC expires at 18:20
            // UTC. No issuer or audience is set, matching validation that skips both.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] {
                new Claim("id", user.Id.ToString()),
                new Claim("email", user.Email),
                new Claim("roleId",user.RoleId.ToString()),
            }),
                Expires = DateTime.UtcNow.AddMinutes(500),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }
        public UserTokenModel ValidateJwtToken(string token)
        {
            // Null and invalid tokens both give null, so callers cannot tell them apart.
            if (token == null)
                return null;
            var tokenHandler = new JwtSecurityTokenHandler();
            var key = Encoding.ASCII.GetBytes(_configuration.SecretKey);
            try
            {
                // Lifetime is checked by default, and with ClockSkew zero a token is rejected as
                // soon as Expires passes instead of after the default five-minute grace.
                tokenHandler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(key),
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.Zero
                }, out SecurityToken validatedToken);
                var jwtToken = (JwtSecurityToken)validatedToken;
                // First throws when a claim is absent, and Int32.Parse throws on text that is not
                // an integer in int range; both end in the catch and return null.
                int id = Int32.Parse(jwtToken.Claims.First(x => x.Type == "id").Value);
                string email = jwtToken.Claims.First(x => x.Type == "email").Value;
                int roleId = Int32.Parse(jwtToken.Claims.First(x => x.Type == "roleId").Value);

                return new UserTokenModel
                {
                    Id = id,
                    Email = email,
                    RoleId= roleId,
                };
            }
            catch
            {
                // return null if validation fails
                return null;
            }
        }
    }
}
