/*
 * Generic data-access contract for entities built on CommonBase with a comparable Id type; each
 * call returns a ServiceResponse of a view type the caller chooses. Add and Update take a filter
 * expression, which UserService fills with an email or id match, and Delete defaults isPermanent
 * to false.
 */
using ObsaVex.DBModels;
using System.Linq.Expressions;
using ObsaVex.ViewModels;

namespace ObsaVex.IService
{
    public interface IGenericService<Entity, IdType> where Entity : CommonBase<IdType>
                                                             where IdType : IComparable
    {
        Task<ServiceResponse<ViewModel>> Add<ViewModel, AddModel>(AddModel model, System.Linq.Expressions.Expression<Func<Entity, bool>> expression);
        Task<ServiceResponse<ViewModel>> Delete<ViewModel>(IdType id, bool isPermanent = false);
        Task<ServiceResponse<ViewModel>> Get<ViewModel>(IdType id);
        Task<ServiceResponse<List<EntityViewModel>>> GetAll<EntityViewModel>(Expression<Func<Entity, bool>> expression);
        Task<ServiceResponse<ViewModel>> Update<ViewModel, UpdateModel>(IdType id, UpdateModel model, Expression<Func<Entity, bool>> expression);
    }
}
