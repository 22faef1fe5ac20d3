// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection/OracleTransaction, written from the
// project's callers: the connection hands the work to MySqlConnector (MariaDB in sql_mode=ORACLE).
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>Registered under invariant "Oracle.ManagedDataAccess.Client" (system.data/DbProviderFactories) for EF.</summary>
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();
        public override DbConnection CreateConnection() => new OracleConnection();
        public override DbCommand CreateCommand() => new OracleCommand();
        public override DbParameter CreateParameter() => new OracleParameter();
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();
        string _cs;

        public OracleConnection() { Inner.StateChange += (s, e) => OnStateChange(e); }
        public OracleConnection(string connectionString) : this() { ConnectionString = connectionString; }

        public override string ConnectionString { get => _cs; set { _cs = value; Inner.ConnectionString = Translate(value); } }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        /// <summary>
        /// Passes the call to MariaDB, which switches the default database; ODP.NET does not
        /// support ChangeDatabase and throws NotSupportedException instead.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();

        // Oracle's isolation level is READ COMMITTED unless asked otherwise (MariaDB's default is REPEATABLE READ).
        protected override DbTransaction BeginDbTransaction(IsolationLevel il) =>
            new OracleTransaction(this, Inner.BeginTransaction(il == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : il));
        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        /// <summary>
        /// Any isolation level goes through to MariaDB here; ODP.NET accepts only ReadCommitted and
        /// Serializable and throws ArgumentException for the others.
        /// </summary>
        public new OracleTransaction BeginTransaction(IsolationLevel il) => (OracleTransaction)BeginDbTransaction(il);
        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
        protected override DbProviderFactory DbProviderFactory => OracleClientFactory.Instance;
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }

        /// <summary>
        /// "Data Source=host[:port]/SERVICE;User Id=u;Password=p" -> MySqlConnector. The service name
        /// (else the user's own schema, as in Oracle) is the default database. Oracle-only keys are ignored.
        /// </summary>
        static string Translate(string cs)
        {
            var src = new DbConnectionStringBuilder { ConnectionString = cs ?? "" };
            // GuidFormat=None: CHAR(36) stays a string, as in Oracle; the caller's transaction is implied.
            var b = new MySqlConnectionStringBuilder { CharacterSet = "utf8mb4", GuidFormat = MySqlGuidFormat.None, IgnoreCommandTransaction = true };
            foreach (string k in src.Keys)
            {
                var v = Convert.ToString(src[k]);
                switch (k.ToLowerInvariant())
                {
                    case "data source":
                        // Only the host[:port]/service form is parsed here; ODP.NET also accepts
                        // TNS aliases and full connect descriptors, which this stub cannot
                        // resolve.
                        var ds = v.Trim().TrimStart('/');
                        var slash = ds.IndexOf('/');
                        var host = slash < 0 ? ds : ds.Substring(0, slash);
                        if (slash >= 0) b.Database = ds.Substring(slash + 1);
                        var colon = host.IndexOf(':');
                        b.Server = colon < 0 ? host : host.Substring(0, colon);
                        if (colon >= 0) b.Port = uint.Parse(host.Substring(colon + 1));
                        break;
                    case "user id": b.UserID = v; break;
                    case "password": b.Password = v; break;
                    case "pooling": b.Pooling = bool.Parse(v); break;
                    case "min pool size": b.MinimumPoolSize = uint.Parse(v); break;
                    case "max pool size": b.MaximumPoolSize = uint.Parse(v); break;
                    case "connection timeout": b.ConnectionTimeout = uint.Parse(v); break;
                }
            }
            if (string.IsNullOrEmpty(b.Database)) b.Database = b.UserID;
            return b.ConnectionString;
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        readonly OracleConnection _conn;
        readonly MySqlTransaction _inner;
        internal OracleTransaction(OracleConnection conn, MySqlTransaction inner) { _conn = conn; _inner = inner; }
        public new OracleConnection Connection => _conn;
        protected override DbConnection DbConnection => _conn;
        public override IsolationLevel IsolationLevel => _inner.IsolationLevel;
        public override void Commit() => _inner.Commit();
        public override void Rollback() => _inner.Rollback();
        protected override void Dispose(bool disposing) { if (disposing) _inner.Dispose(); base.Dispose(disposing); }
    }
}
