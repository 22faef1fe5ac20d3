/*
 * Opens a MongoDB database and writes documents of type T to a collection named after T. Each
 * instance makes its own MongoClient and takes the database name from the connection URL. The
 * parameterless constructor reads the TIEMCHUNG_MONGODB connection string, and the other
 * constructor takes a URL directly.
 */
using MongoDB.Driver;
using System.Configuration;
using System.Threading.Tasks;

namespace DAL.Mongo
{
    public class MongoDbRepository<T>
    {
        MongoClient client;
        IMongoDatabase database;

        /// <summary>
        /// Throws NullReferenceException if the config has no connection string under that name.
        /// </summary>
        public MongoDbRepository()
        {
            var url = new MongoUrl(ConfigurationManager.ConnectionStrings["TIEMCHUNG_MONGODB"].ConnectionString);
            client = new MongoClient(url);
            database = client.GetDatabase(url.DatabaseName);
        }

        public MongoDbRepository(string connectionString)
        {
            var url = new MongoUrl(connectionString);
            client = new MongoClient(url);
            database = client.GetDatabase(url.DatabaseName);
        }

        public IMongoCollection<T> Collection
        {
            get
            {
                // Uses the class's simple name, so MongoDbRepository<LOG_TIN_NHAN> writes to a
                // collection called LOG_TIN_NHAN.
                return database.GetCollection<T>(typeof(T).Name);
            }
        }

        /// <summary>
        /// With an ObjectId id left empty, the driver generates one before sending.
        /// </summary>
        public async Task Insert(T t)
        {
            await Collection.InsertOneAsync(t);
        }

        /// <summary>
        /// InsertManyAsync is ordered by default, so on a failure the documents after the failing
        /// one are not written.
        /// </summary>
        public async Task InsertMany(System.Collections.Generic.IEnumerable<T> t)
        {
            await Collection.InsertManyAsync(t);
        }
    }
}
