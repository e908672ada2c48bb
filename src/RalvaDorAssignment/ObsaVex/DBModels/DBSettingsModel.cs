/*
 * MongoDB connection string and database name that services open collections with, plus
 * CollectionName.
 */
namespace ObsaVex.DBModels
{
    public class DBSettingsModel
    {
        public string ConnectionString { get; set; } = null!;

        public string DatabaseName { get; set; } = null!;
        public string CollectionName { get; set; } = null!;
    }
}
