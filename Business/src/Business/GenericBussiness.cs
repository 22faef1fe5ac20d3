using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Business.CommonHelper;
using Dapper;
using DAL.Repository;
using log4net;
using Model.TCMR;
using Nest;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    /// <summary>
    /// Base of the business classes: an Entities context with a repository over the entity set T,
    /// and Dapper helpers that run raw SQL on a connection of their own (connection string
    /// "DapperContext"), so they see only what has been saved.
    /// </summary>
    public class GenericBussiness<T> where T : class
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(GenericBussiness<T>));

        public Entities context;

        /// <summary>
        /// Built over context; a derived class may replace it with one over another context.
        /// </summary>
        protected GenericRepository<T> repository;

        public string CurrentUsername { get; set; }

        /// <summary>
        /// Without a context the class works on a new Entities of its own.
        /// </summary>
        public GenericBussiness(Entities context = null)
        {
            this.context = context ?? new Entities();
            repository = new GenericRepository<T>(this.context);
        }

        /// <summary>
        /// Builds the context from a connection string name. The parameter is typed object so that
        /// a derived class's base(null) still binds to the constructor above.
        /// </summary>
        public GenericBussiness(object connectionString)
            : this(new Entities(Convert.ToString(connectionString)))
        {
        }

        public IQueryable<T> All
        {
            get { return repository.All; }
        }

        public T Find(params object[] keyValues)
        {
            return repository.Find(keyValues);
        }

        public void Insert(T entity)
        {
            repository.Insert(entity);
        }

        public T Update(T entity)
        {
            repository.Update(entity);
            return entity;
        }

        /// <summary>
        /// Takes the entity itself or its key.
        /// </summary>
        public virtual void Delete(object model)
        {
            repository.Delete(model as T ?? repository.Find(model));
        }

        public virtual void DeleteAll(List<T> entities)
        {
            foreach (var entity in entities)
                Delete(entity);
        }

        public void DeleteBy(Expression<Func<T, bool>> predicate)
        {
            foreach (var entity in repository.All.Where(predicate).ToList())
                repository.Delete(entity);
        }

        public void Save()
        {
            repository.Save();
        }

        /// <summary>
        /// Writes one row at once: a new one (not tracked, key unset) is inserted and its key read
        /// back; any other is written back whole, whether or not this context loaded it.
        /// </summary>
        public void Save(T entity)
        {
            var keys = ((IObjectContextAdapter)context).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers;
            if (context.Entry(entity).State == EntityState.Detached
                && keys.All(k => Convert.ToDecimal(typeof(T).GetProperty(k.Name).GetValue(entity) ?? 0m) == 0))
                repository.Insert(entity);
            else
                repository.Update(entity);
            repository.Save();
        }

        /// <summary>
        /// A business class of type B over the same context; B needs a constructor taking Entities.
        /// </summary>
        public B GetBusiness<B>()
        {
            return (B)typeof(B).GetConstructor(new[] { typeof(Entities) }).Invoke(new object[] { context });
        }

        /// <summary>
        /// The sequence name cannot be a bind variable, so it goes into the SQL text.
        /// </summary>
        public decimal GetNextSEQValue(string seqName)
        {
            return context.Database.SqlQuery<decimal>("SELECT " + seqName + ".NEXTVAL FROM DUAL").FirstOrDefault();
        }

        public IDbConnection GetDbConnection()
        {
            return new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString);
        }

        public IDbConnection GetDbConnection(string connectionString)
        {
            return new OracleConnection(connectionString);
        }

        /// <summary>
        /// The overloads taking connectionStr run on that connection string (a report's
        /// TCMR_TYPE.NIIS_VALUE); null means the default one, which is also where a call passing
        /// null for param lands.
        /// </summary>
        IDbConnection Connect(string connectionStr)
        {
            return connectionStr == null ? GetDbConnection() : GetDbConnection(connectionStr);
        }

        /// <summary>
        /// Each helper opens a connection for the one statement and closes it before returning;
        /// Query must therefore stay buffered (its default), so every row is read before that.
        /// </summary>
        public IEnumerable<dynamic> Query(string cmdText, object param = null, IDbTransaction transaction = null,
            bool buffered = true, int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = GetDbConnection())
            {
                return connection.Query(cmdText, param, transaction, buffered, commandTimeout, commandType);
            }
        }

        public IEnumerable<K> Query<K>(string cmdText, object param = null, IDbTransaction transaction = null,
            bool buffered = true, int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            return Query<K>(cmdText, null, param, transaction, buffered, commandTimeout, commandType);
        }

        public IEnumerable<K> Query<K>(string cmdText, string connectionStr, object param = null, IDbTransaction transaction = null,
            bool buffered = true, int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = Connect(connectionStr))
            {
                return connection.Query<K>(cmdText, param, transaction, buffered, commandTimeout, commandType);
            }
        }

        public K QueryFirst<K>(string sql, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            return QueryFirst<K>(sql, null, param, transaction, commandTimeout, commandType);
        }

        /// <summary>The default of K when no row matches: callers test the result for null.</summary>
        public K QueryFirst<K>(string sql, string connectionStr, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = Connect(connectionStr))
            {
                return connection.QueryFirstOrDefault<K>(sql, param, transaction, commandTimeout, commandType);
            }
        }

        public Task<IEnumerable<K>> QueryAsync<K>(string sql, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            return QueryAsync<K>(sql, null, param, transaction, commandTimeout, commandType);
        }

        public async Task<IEnumerable<K>> QueryAsync<K>(string sql, string connectionStr, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = Connect(connectionStr))
            {
                return await connection.QueryAsync<K>(sql, param, transaction, commandTimeout, commandType);
            }
        }

        /// <summary>The default of K when no row matches: callers test the result for null.</summary>
        public async Task<K> QueryFirstAsync<K>(string sql, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = GetDbConnection())
            {
                return await connection.QueryFirstOrDefaultAsync<K>(sql, param, transaction, commandTimeout, commandType);
            }
        }

        public int Execute(string sql, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = GetDbConnection())
            {
                return connection.Execute(sql, param, transaction, commandTimeout, commandType);
            }
        }

        public async Task<int> ExecuteAsync(string sql, object param = null, IDbTransaction transaction = null,
            int? commandTimeout = null, CommandType? commandType = CommandType.Text)
        {
            using (var connection = GetDbConnection())
            {
                return await connection.ExecuteAsync(sql, param, transaction, commandTimeout, commandType);
            }
        }

        /// <summary>
        /// A client for the server named by the ELASTICSEARCH_SERVER setting. Field names are kept
        /// as the properties spell them, as the indexing side writes them.
        /// </summary>
        public ElasticClient GetElasticClient()
        {
            var settings = new ConnectionSettings(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]))
                .DefaultIndex(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX])
                .DefaultFieldNameInferrer(x => x);
            return new ElasticClient(settings);
        }

        /// <summary>
        /// Every hit of a search opened with Scroll("1m"): its first page, then each scroll page
        /// until one comes back empty. The scroll is cleared at the end.
        /// </summary>
        public List<TDocument> ReadScroll<TDocument>(IElasticClient client, ISearchResponse<TDocument> res) where TDocument : class
        {
            var documents = new List<TDocument>(res.Documents);
            while (res.Documents.Any())
            {
                res = client.Scroll<TDocument>("1m", res.ScrollId);
                documents.AddRange(res.Documents);
            }
            if (!string.IsNullOrEmpty(res.ScrollId))
            {
                client.ClearScroll(c => c.ScrollId(res.ScrollId));
            }
            return documents;
        }
    }
}
