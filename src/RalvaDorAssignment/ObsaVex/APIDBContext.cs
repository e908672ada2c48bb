/*
 * Opens one MongoDB database from the configured connection string and database name, and hands
 * out typed collections of that database by name.
 */
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using ObsaVex.DBModels;

namespace ObsaVex
{
    public class APIDBContext : IAPIDBContext
    {
        private readonly IMongoDatabase _database;

        public APIDBContext(IOptions<DBSettingsModel> DatabaseSettings)
        {
            _database = new MongoClient(DatabaseSettings.Value.ConnectionString).GetDatabase(DatabaseSettings.Value.DatabaseName);
        }

        public IMongoCollection<T> GetCollection<T>(String name)
        {
            return _database.GetCollection<T>(name);
        }
    }
}
