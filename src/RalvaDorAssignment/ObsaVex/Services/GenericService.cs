/*
 * Gives generic create, read, update and delete operations over a MongoDB collection chosen by the
 * entity type, and wraps each outcome in a ServiceResponse carrying an HTTP status code. Each
 * method loads or writes whole documents in the collection opened by the constructor. AutoMapper
 * turns caller models into entities and stored entities into the requested view model. Get sees
 * only records whose IsActive is true, while Update and Delete find records by Id alone. A
 * non-permanent Delete archives a record by clearing IsActive instead of removing it.
 */
using AutoMapper;
using Microsoft.Extensions.Options;
using ObsaVex.DBModels;
using ObsaVex.IService;
using ObsaVex.Utilities;
using ObsaVex.ViewModels;
using MongoDB.Driver;
using System.Linq.Expressions;
using System.Net;

namespace ObsaVex.Services
{
    /// <summary>
    /// Entity must derive from CommonBase&lt;IdType&gt;, which supplies the Id, IsActive and
    /// CreatedAt members this class reads and writes.
    /// </summary>
    public class GenericService<Entity, IdType> : IGenericService<Entity, IdType> where Entity : CommonBase<IdType> where IdType : IComparable
    {
        protected APIDBContext _context;
        public readonly IMapper _mapper;
        public readonly IConfigManager _config;
        /// <summary>
        /// The collection is named after the entity's simple type name, so an entity class Product
        /// is stored in a collection called "Product".
        /// </summary>
        private readonly IMongoCollection<Entity> _dbCollection;
        public GenericService(IOptions<DBSettingsModel> DatabaseSettings, IAuthService authService, IMapper mapper, IConfigManager configManager)
        {
            _mapper = mapper;
            _config = configManager;
            var mongoClient = new MongoClient(DatabaseSettings.Value.ConnectionString);
            var mongoDatabase = mongoClient.GetDatabase(DatabaseSettings.Value.DatabaseName);
            _dbCollection = mongoDatabase.GetCollection<Entity>(typeof(Entity).Name);
        }
        public long LoggedUserId { get; set; }
        public UserTokenModel LoggedUser { get; set; }

        /// <summary>
        /// Getting all the record in the list pf entity type
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<EntityViewModel>>> GetAll<EntityViewModel>(Expression<Func<Entity, bool>> expression)
        {
            // The caller's expression is the whole filter, so this adds no IsActive condition and
            // archived records appear unless the expression excludes them.
            var findResult = _dbCollection.Find(expression);
            var List = await findResult.ToListAsync();
            // An empty match gives NotFound with no data instead of OK with an empty list.
            if (List.Count == 0)
            {
                return new ServiceResponse<List<EntityViewModel>>(HttpStatusCode.NotFound, "Empty");
            }
            return new ServiceResponse<List<EntityViewModel>>(HttpStatusCode.OK, _mapper.Map<List<EntityViewModel>>(List), "Success");
        }
        /// <summary>
        /// Getting the record with the provided id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<ViewModel>> Get<ViewModel>(IdType id)
        {
            // An archived record (IsActive false) gives the same NotFound as an Id that does not
            // exist.
            var entity = await _dbCollection.Find(x => x.Id.Equals(id) && x.IsActive == true).FirstOrDefaultAsync();
            if (entity == null)
            {
                return new ServiceResponse<ViewModel>(HttpStatusCode.NotFound, "Id is not found");
            }
            return new ServiceResponse<ViewModel>(HttpStatusCode.OK, _mapper.Map<ViewModel>(entity), "Success");
        }
        /// <summary>
        /// Add the record with ViewModel
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<ViewModel>> Add<ViewModel, AddModel>(AddModel model, Expression<Func<Entity, bool>> expression)
        {
            if (model == null)
            {
                // A null model returns BadRequest with neither data nor a message.
                return new ServiceResponse<ViewModel>(HttpStatusCode.BadRequest, default, null);
            }
            // The expression serves as the duplicate check: any existing document that matches it,
            // such as x => x.Name == model.Name, blocks the insert.
            var recordInDB = await _dbCollection.Find(expression).FirstOrDefaultAsync();
            if (recordInDB == null)
            {
                Entity dbEntity = _mapper.Map<Entity>(model);
                // CreatedAt is set after mapping, so it overrides any value the add model carried.
                dbEntity.CreatedAt = DateTime.UtcNow;
                await this._dbCollection.InsertOneAsync(dbEntity);
                return new ServiceResponse<ViewModel>(HttpStatusCode.OK, _mapper.Map<ViewModel>(dbEntity), "Added Sucessfully");
            }
            else
            {
                return new ServiceResponse<ViewModel>(HttpStatusCode.UnprocessableEntity, "Record Already exists.");
            }
        }
        /// <summary>
        /// Update with the entiy type
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<ViewModel>> Update<ViewModel, UpdateModel>(IdType id, UpdateModel model, Expression<Func<Entity, bool>> expression)
        {
            // This lookup does not filter on IsActive, so archived records can still be updated.
            Entity entity = await this._dbCollection.Find(x => x.Id.Equals(id)).FirstOrDefaultAsync();
            if (entity != null)
            {
                // Map(model, entity) copies the model's mapped members onto the loaded entity, so
                // members the mapping leaves out keep their stored values before the full document
                // is replaced.
                entity = _mapper.Map(model, entity);
                await this._dbCollection.ReplaceOneAsync(x => x.Id.Equals(id), entity);
                return new ServiceResponse<ViewModel>(HttpStatusCode.OK, _mapper.Map<ViewModel>(entity), "Record updated");
            }
            else
            {
                return new ServiceResponse<ViewModel>(HttpStatusCode.NotFound, "The Id is not Found in Database");
            }
        }
        /// <summary>
        /// Deleting the record with the record id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isPermanent"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<ViewModel>> Delete<ViewModel>(IdType id, bool isPermanent = false)
        {
            // The lookup ignores IsActive, so archiving an already archived record still returns
            // OK.
            var obj = await this._dbCollection.Find(x => x.Id.Equals(id)).FirstOrDefaultAsync();
            if (obj != null)
            {
                if (isPermanent)
                {
                    // After a permanent delete, the response is built from the copy loaded above.
                    this._dbCollection.DeleteOne(x => x.Id.Equals(id));
                }
                else
                {
                    // Archiving keeps the document and clears IsActive, which hides it from Get.
                    obj.IsActive = false;
                    this._dbCollection.ReplaceOne(x => x.Id.Equals(id), obj);
                }
                var entity = _mapper.Map<ViewModel>(obj);
                return new ServiceResponse<ViewModel>(HttpStatusCode.OK, entity, $"Record {(isPermanent ? "deleted" : "archieved")}");
            }
            return new ServiceResponse<ViewModel>(HttpStatusCode.NotFound, "Record not found");
        }
    }
}
