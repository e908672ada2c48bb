/*
 * Adds user operations to the generic service keyed by long: create, list, fetch, update and
 * remove by id, plus sign-in by email and password.
 */
using ObsaVex.DBModels;
using ObsaVex.ViewModels;
using System.Linq.Expressions;

namespace ObsaVex.IService
{
    public interface IUserService : IGenericService<User, long>
    {
        Task<ServiceResponse<UserModel>> AddUser(AddUser user, Expression<Func<User, bool>> expression);
        Task<List<UserModel>> GetAsync();
        Task<UserModel> GetAsync(long id);
        Task RemoveAsync(long id);
        Task<UserTokenModel> SignInUser(string email, string password);
        Task UpdateAsync(long id, AddUser updatedUser);
    }
}
