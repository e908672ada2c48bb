/*
 * Rotates refresh tokens stored in the MongoDB "RefreshToken" collection and issues fresh JWTs for
 * their users. RefreshToken finds the user through getUserByRefreshToken and rejects unknown,
 * revoked or expired tokens with ArgumentException. It then marks the old token revoked and
 * replaced, inserts a new one from GenerateRefreshToken under the next numeric Id, and returns the
 * new refresh token with a JWT from IJwtService. Ids come from the code, not the database: each
 * insert reads the highest stored Id and adds one, and Add stores tokens mapped from
 * AddRefreshToken the same way.
 */
using MongoDB.Driver;
using ObsaVex.DBModels;
using ObsaVex.IService;
using Microsoft.Extensions.Options;
using AutoMapper;
using System.Threading.Tasks;
using ObsaVex.Utilities;
using ObsaVex.ViewModels;
using System;
using System.Security.Cryptography;

namespace ObsaVex.Services
{
    public class RefreshTokenService : GenericService<RefreshToken, long>, IRefreshTokenService
    {
        private readonly IMongoCollection<RefreshToken> _refreshTokenCollection;
        private readonly IMongoCollection<User> _usersCollection;
        public readonly IConfigManager _configuration;
        private readonly IJwtService _jwtService;
        private readonly IMapper _mapper;
        private static readonly IAuthService authService;
        public RefreshTokenService(IOptions<DBSettingsModel> DatabaseSettings, IMapper mapper, IConfigManager iconfigManager, IJwtService jwtService) : base(DatabaseSettings, authService, mapper, iconfigManager)
        {
            _mapper=mapper;
            _configuration=iconfigManager;
            _jwtService=jwtService;
            // Opens its own MongoClient and binds the "User" and "RefreshToken" collections by
            // fixed name, independent of CollectionName.
            var mongoClient = new MongoClient(DatabaseSettings.Value.ConnectionString);
            var mongoDatabase = mongoClient.GetDatabase(DatabaseSettings.Value.DatabaseName);
            _usersCollection = mongoDatabase.GetCollection<User>("User");
            _refreshTokenCollection = mongoDatabase.GetCollection<RefreshToken>("RefreshToken");
        }
        public async Task<AuthenticationResponse> RefreshToken(string? existingRefreshToken, string? ipAddress)
        {
            var user = getUserByRefreshToken(existingRefreshToken);

            // Covers both a token string stored nowhere and a stored token whose UserId matches no
            // user.
            if (user == null) throw new ArgumentException("Invalid token");
            var oldRefreshToken = _refreshTokenCollection.Find(x => x.Token==existingRefreshToken).FirstOrDefault();
            // IsActive here is RefreshToken's computed property, false once Revoked is set or
            // UtcNow reaches Expires, so a token that was already rotated is refused.
            if (oldRefreshToken.IsRevoked || !oldRefreshToken.IsActive)
            {
                throw new ArgumentException("Invalid token");
            }

            // replace old refresh token with a new one (rotate token)
            var newRefreshToken = GenerateRefreshToken(ipAddress);
            // The replacement is generated before the old token is marked, so ReplacedByToken can
            // record its string.
            oldRefreshToken.Revoked=DateTime.UtcNow;
            oldRefreshToken.RevokedByIp = ipAddress;
            oldRefreshToken.ReasonRevoked = "Replaced by new token";
            oldRefreshToken.ReplacedByToken = newRefreshToken.Token;

            // Writes back the whole stored document matched by Id, so all four revocation fields
            // are saved together.
            await _refreshTokenCollection.ReplaceOneAsync(x => x.Id==oldRefreshToken.Id, oldRefreshToken);

            // Sorting by Id descending with a limit of one returns the document with the highest
            // Id, and .Result blocks until it arrives. A highest Id of 41 gives the new token Id
            // 42; an empty collection gives 1.
            var lastRefreshToken = _refreshTokenCollection.Find(_ => true).Limit(1).SortByDescending(i => i.Id).FirstOrDefaultAsync();
            long id = lastRefreshToken.Result==null? 1 : lastRefreshToken.Result.Id+1;
            newRefreshToken.Id=id;
            // GenerateRefreshToken leaves UserId unset, so the owner is copied from the user found
            // for the old token.
            newRefreshToken.UserId=user.Id;
            await _refreshTokenCollection.InsertOneAsync(newRefreshToken);
            // Only Id, Email and the names are copied, and these are the values GenerateJwtToken
            // turns into the new access token's claims.
            var userResponse = new UserTokenModel
            {
                Id=user.Id,
                Email=user.Email,
                FirstName=user.FirstName,
                LastName=user.LastName,
            };

            var response = new AuthenticationResponse(userResponse, newRefreshToken.Token, _jwtService.GenerateJwtToken(userResponse));

            return response;

        }
        /// <summary>
        /// Returns an unsaved token with Id and UserId left at zero, which callers assign before
        /// inserting. Expires is UtcNow plus TokenExpiryDays; a setting of 7 gives one week.
        /// </summary>
        public RefreshToken GenerateRefreshToken(string? ipAddress)
        {
            string getUniqueToken()
            {
                // token is a cryptographically strong random sequence of values
                var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));

                // ensure token is unique by checking against db
                var tokenExists = _refreshTokenCollection.Find(rt => rt.Token==token).Any();
                // 64 random bytes encode to an 88-character Base64 string; if that string is
                // already stored, the local function calls itself to draw again.
                if (tokenExists)
                    return getUniqueToken();

                return token;
            }

            return new RefreshToken
            {
                Token=getUniqueToken(),
                Expires=DateTime.UtcNow.AddDays(_configuration.TokenExpiryDays),
                CreatedAt=DateTime.UtcNow,
                CreatedByIp = ipAddress,
            };
        }
        /// <summary>
        /// Two lookups, first the token's UserId and then the user; returns null when either finds
        /// nothing.
        /// </summary>
        private User getUserByRefreshToken(string? token)
        {
            var userId = _refreshTokenCollection.Find(rt => rt.Token==token).FirstOrDefault()?.UserId;
            if (userId is null)
                return null;
            var user = _usersCollection.Find(u => u.Id==userId).FirstOrDefault();
            return user;
        }
        /// <summary>
        /// Maps by matching names, so Revoked stays null and the stored token starts out not
        /// revoked. A null argument inserts nothing, though the Id lookup is still issued.
        /// </summary>
        public void Add(AddRefreshToken addRefreshtoken)
        {
            var lastRefreshToken = _refreshTokenCollection.Find(_ => true).Limit(1).SortByDescending(i => i.Id).FirstOrDefaultAsync();

            if (addRefreshtoken!=null)
            {
                // Same numbering as in RefreshToken: a highest stored Id of 9 gives 10, and an
                // empty collection gives 1.
                addRefreshtoken.Id=lastRefreshToken.Result==null? 1 : lastRefreshToken.Result.Id+1;
                RefreshToken refreshToken = _mapper.Map<RefreshToken>(addRefreshtoken);
                _refreshTokenCollection.InsertOneAsync(refreshToken);
            }
        }
    }
}
