// Stand-in for Oracle.ManagedDataAccess.Client.OracleCommand, written from the project's callers:
// Oracle ":name" bind variables become MySqlConnector parameters, bound by position unless BindByName
// (as ODP.NET does), and ArrayBindCount runs the statement once per array element; OracleSql rewrites
// the Oracle constructs that MariaDB lacks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand, ICloneable
    {
        readonly OracleParameterCollection _params = new OracleParameterCollection();

        public OracleCommand() { }
        public OracleCommand(string commandText) { CommandText = commandText; }
        public OracleCommand(string commandText, OracleConnection conn) { CommandText = commandText; Connection = conn; }

        public override string CommandText { get; set; }
        /// <summary>
        /// Defaults to 30 seconds in this stub, unlike ODP.NET, where a new OracleCommand's
        /// CommandTimeout is 0 and a statement runs with no time limit.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>False (ODP.NET's default): the n-th placeholder takes the n-th parameter.</summary>
        public bool BindByName { get; set; }
        /// <summary>When above 0, each parameter's Value is an array of this length and the statement runs once per element.</summary>
        public int ArrayBindCount { get; set; }
        public new OracleConnection Connection { get; set; }
        /// <summary>Set by the EF provider for its own ';'-separated statements; Oracle runs one statement per command.</summary>
        internal bool Batch { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        public new OracleParameterCollection Parameters => _params;
        protected override DbParameterCollection DbParameterCollection => _params;
        public new OracleTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }
        /// <summary>
        /// An empty body in this stub, so a running statement goes on to its end, unlike ODP.NET,
        /// whose Cancel asks the server to stop the statement that the command is running.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        /// <summary>EF keeps one command per query plan and runs clones of it.</summary>
        public object Clone()
        {
            var c = new OracleCommand(CommandText, Connection) { CommandType = CommandType, CommandTimeout = CommandTimeout, BindByName = BindByName, Transaction = Transaction, Batch = Batch };
            foreach (OracleParameter p in _params) c._params.Add(p.Clone());
            return c;
        }

        MySqlCommand Build(int row = -1)
        {
            var bound = new List<OracleParameter>();
            var sql = BindVariables(CommandText, name =>
            {
                OracleParameter p;
                if (BindByName)
                {
                    var i = _params.IndexOf(name);
                    if (i < 0) throw new InvalidOperationException("ORA-01008: not all variables bound (:" + name + ")");
                    p = _params[i];
                }
                else
                {
                    if (bound.Count >= _params.Count) throw new InvalidOperationException("ORA-01008: not all variables bound (:" + name + ")");
                    p = _params[bound.Count];
                }
                bound.Add(p);
                return "@__b" + (bound.Count - 1);
            });
            if (!BindByName && bound.Count < _params.Count) throw new InvalidOperationException("ORA-01036: illegal variable name/number");
            if (CommandType == CommandType.Text) sql = OracleSql.Translate(sql, Batch, Connection.Inner);
            var c = new MySqlCommand(sql, Connection.Inner) { CommandTimeout = CommandTimeout, CommandType = CommandType };
            for (int i = 0; i < bound.Count; i++) c.Parameters.Add(bound[i].ToMySql("@__b" + i, row));
            return c;
        }

        public override int ExecuteNonQuery()
        {
            if (ArrayBindCount <= 0) using (var c = Build()) return c.ExecuteNonQuery();
            int n = 0;
            for (int row = 0; row < ArrayBindCount; row++) using (var c = Build(row)) n += c.ExecuteNonQuery();
            return n;
        }

        public override object ExecuteScalar() { using (var c = Build()) return OracleDataReader.Number(c.ExecuteScalar()); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { var c = Build(); return new OracleDataReader(c.ExecuteReader(behavior), c); }
        public new OracleDataReader ExecuteReader() => (OracleDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        /// <summary>Replaces each :name outside literals, quoted identifiers and comments by map(name).</summary>
        static string BindVariables(string sql, Func<string, string> map)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            var sb = new StringBuilder(sql.Length + 16);
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char ch = sql[i];
                int j = i + 1;
                if (ch == '\'' || ch == '"' || ch == '`')
                {
                    while (j < n && !(sql[j] == ch && (j + 1 >= n || sql[j + 1] != ch))) j += sql[j] == ch ? 2 : 1;
                    j = Math.Min(j + 1, n);
                }
                else if (ch == '-' && j < n && sql[j] == '-') { j = sql.IndexOf('\n', i); if (j < 0) j = n; }
                else if (ch == '/' && j < n && sql[j] == '*') { j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2; }
                else if (ch == ':' && j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_') && (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == ':')))
                {
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '$' || sql[j] == '#')) j++;
                    sb.Append(map(sql.Substring(i + 1, j - i - 1)));
                    i = j;
                    continue;
                }
                sb.Append(sql, i, j - i);
                i = j;
            }
            return sb.ToString();
        }
    }
}
