/*
 * Manages user documents in the MongoDB "User" collection: listing and fetching them as UserModel,
 * creating and updating them with hashed passwords, deleting them and checking sign-in
 * credentials. Passwords go through HashUtility into PasswordHash and PasswordSalt, and the plain
 * Password is set to null before the inherited Add or Update is called. New users get the highest
 * stored Id plus one, and a user matching the caller's expression turns creation into an
 * UnprocessableEntity response.
 */
using MongoDB.Driver;
using ObsaVex.DBModels;
using ObsaVex.IService;
using Microsoft.Extensions.Options;
using AutoMapper;
using System.Threading.Tasks;
using ObsaVex.Utilities;
using ObsaVex.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
namespace ObsaVex.Services
{
    public class UserService : GenericService<User, long>, IUserService
    {
        private readonly IMongoCollection<RefreshToken> _refreshTokenCollection;
        private readonly IMongoCollection<User> _usersCollection;
        public readonly IConfigManager _configuration;
        private readonly IJwtService _jwtService;
        private readonly IMapper _mapper;
        private static readonly APIDBContext context;
        private static readonly IAuthService authService;
        public UserService(IOptions<DBSettingsModel> DatabaseSettings, IMapper mapper, IConfigManager iconfigManager, IJwtService jwtService) : base(DatabaseSettings, authService, mapper, iconfigManager)
        {
            _mapper=mapper;
            _configuration=iconfigManager;
            _jwtService=jwtService;
            // Opens its own MongoClient and binds the "User" and "RefreshToken" collections by
            // fixed name.
            var mongoClient = new MongoClient(DatabaseSettings.Value.ConnectionString);
            var mongoDatabase = mongoClient.GetDatabase(DatabaseSettings.Value.DatabaseName);
            _usersCollection = mongoDatabase.GetCollection<User>("User");
            _refreshTokenCollection = mongoDatabase.GetCollection<RefreshToken>("RefreshToken");
        }
        public async Task<List<UserModel>> GetAsync()
        {
            // Loads every user with no filter or paging, then maps each one to UserModel.
            var userList = await _usersCollection.Find(_ => true).ToListAsync();
            List<UserModel> models = new List<UserModel>();
            foreach (User user in userList)
            {
                UserModel userModel = _mapper.Map<UserModel>(user);
                models.Add(userModel);
            }
            return models;
        }
        public async Task<UserModel?> GetAsync(long id)
        {
            // When no user has this id, FirstOrDefaultAsync yields null and that null is what gets
            // mapped.
            var user = await _usersCollection.Find(x => x.Id==id).FirstOrDefaultAsync();
            return _mapper.Map<UserModel>(user);
        }
        public async Task UpdateAsync(long id, AddUser updatedUser)
        {
            // Starts from the caller's fields, then carries over the stored hash and salt so an
            // update without a password keeps the old credentials; with no stored user, both stay
            // null.
            AddUserModel model = _mapper.Map<AddUserModel>(updatedUser);
            var userdetails = await _usersCollection.Find(x => x.Id==id).FirstOrDefaultAsync();
            model.Id=id;
            model.PasswordHash = userdetails?.PasswordHash;
            model.PasswordSalt = userdetails?.PasswordSalt;
            // A non-null Password produces a new hash and salt from HashUtility, replacing the
            // carried-over pair.
            if (updatedUser.Password is not null)
            {
                byte[] passwordHash, passwordSalt;
                HashUtility.CreatePasswordHash(model.Password, out passwordHash, out passwordSalt);
                model.PasswordHash = passwordHash;
                model.PasswordSalt = passwordSalt;
            }
            // Cleared in every case, so the plain password is never passed to Update.
            model.Password = null;
            // Update gets the id and a filter on the same id; model is passed as AddUser but is an
            // AddUserModel with the hash fields set.
            await Update<UserModel, AddUser>(id, model, x => x.Id==id);
        }
        /// <summary>
        /// Deletes at most one document with this Id; an unknown id deletes nothing and raises no
        /// error.
        /// </summary>
        public async Task RemoveAsync(long id) =>
        await _usersCollection.DeleteOneAsync(x => x.Id==id);
        public async Task<UserTokenModel?> SignInUser(string email, string password)
        {
            var user = await _usersCollection.Find(u => u.Email==email).FirstOrDefaultAsync();
            if (user is not null)
            {
                // An unknown email and a wrong password both end in null; only a verified user is
                // mapped to UserTokenModel.
                if (HashUtility.VerifyPasswordHash(password, user.PasswordHash, user.PasswordSalt))
                {
                    UserTokenModel userResponse = _mapper.Map<UserTokenModel>(user);
                    return userResponse;
                }
            }
            return null;
        }
        public async Task<ServiceResponse<UserModel>> AddUser(AddUser user, System.Linq.Expressions.Expression<Func<User, bool>> expression)
        {
            // Hashing happens before the existence check, so it runs even when the user turns out
            // to exist; Password is then cleared so that only the hash and salt remain.
            AddUserModel model = _mapper.Map<AddUserModel>(user);
            byte[] passwordHash, passwordSalt;
            HashUtility.CreatePasswordHash(user.Password, out passwordHash, out passwordSalt);
            model.PasswordHash = passwordHash;
            model.PasswordSalt = passwordSalt;
            model.Password = null;
            if (model == null)
            {
                return new ServiceResponse<UserModel>(HttpStatusCode.BadRequest, null, null);
            }
            // expression is the caller's duplicate test; any matching user makes the call return
            // UnprocessableEntity without inserting.
            var entity = await _usersCollection.Find(expression).FirstOrDefaultAsync();
            // Next Id is the highest stored Id plus one, or 1 for an empty collection: with users
            // up to Id 12, the new user gets 13.
            var lastUser = _usersCollection.Find(_ => true).Limit(1).SortByDescending(i => i.Id).FirstOrDefaultAsync();
            long id =lastUser.Result==null?1:lastUser.Result.Id+1;
            model.Id=id;
            if (entity==null)
            {
                model.CreatedAt = DateTime.UtcNow;
                // The inherited Add gets its own filter on the submitted Email, separate from
                // expression.
                await Add<User, AddUser>(model, x => x.Email==user.Email);
                // The response body is mapped from model, whose Password is already null.
                return new ServiceResponse<UserModel>(System.Net.HttpStatusCode.OK, _mapper.Map<UserModel>(model), "Added Sucessfully");
            }
            else
            {
                return new ServiceResponse<UserModel>(System.Net.HttpStatusCode.UnprocessableEntity, "Record Already exists.");
            }
        }
    }
}
