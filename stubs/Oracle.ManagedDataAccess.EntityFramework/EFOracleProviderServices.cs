// Stand-in for Oracle's EF6 provider (invariant "Oracle.ManagedDataAccess.Client"), written for the
// EDMX model of Model.TCMR.Entities: EF's own SqlProviderServices builds the SQL from the command
// tree and TSqlToMariaDb rewrites it for MariaDB in sql_mode=ORACLE; it runs on an OracleCommand.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Oracle.ManagedDataAccess.EntityFramework
{
    public sealed class EFOracleProviderServices : DbProviderServices
    {
        /// <summary>Read by EF through reflection when the provider is registered in config.</summary>
        public static readonly EFOracleProviderServices Instance = new EFOracleProviderServices();
        const string Token = "2008";
        static DbProviderServices Sql => SqlProviderServices.Instance;

        protected override string GetDbProviderManifestToken(DbConnection connection) => Token;
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Sql.GetProviderManifest(Token);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
        {
            if (tree is DbQueryCommandTree q)
                tree = new DbQueryCommandTree(q.MetadataWorkspace, q.DataSpace, q.Query.Accept(new ConcatRewriter()), false, q.UseDatabaseNullSemantics, q.DisableFilterOverProjectionSimplificationForCustomFunctions);
            var tsql = Sql.CreateCommandDefinition(manifest, tree).CreateCommand();
            var cmd = new OracleCommand(TSqlToMariaDb.Translate(tsql.CommandText)) { CommandType = tsql.CommandType, BindByName = true, Batch = true };
            foreach (DbParameter p in tsql.Parameters)
                cmd.Parameters.Add(new OracleParameter(p.ParameterName, p.Value) { DbType = p.DbType, Size = p.Size, IsNullable = p.IsNullable });
            return CreateCommandDefinition(cmd);
        }
    }

    /// <summary>The SQL Server generator writes Edm.Concat as '+', which MariaDB adds as numbers: call CONCAT() instead
    /// (under a name of its own: a function named CONCAT is written as '+' again).</summary>
    sealed class ConcatRewriter : DefaultExpressionVisitor
    {
        public override DbExpression Visit(DbFunctionExpression e)
        {
            if (e.Function.NamespaceName != "Edm" || e.Function.Name != "Concat") return base.Visit(e);
            var args = e.Arguments.Select(a => a.Accept(this)).ToArray();
            var concat = EdmFunction.Create("ORA_CONCAT", "SqlServer", DataSpace.SSpace, new EdmFunctionPayload
            {
                StoreFunctionName = "CONCAT", IsBuiltIn = true, IsComposable = true,
                Parameters = args.Select((a, i) => FunctionParameter.Create("p" + i, a.ResultType.EdmType, ParameterMode.In)).ToArray(),
                ReturnParameters = new[] { FunctionParameter.Create("r", e.ResultType.EdmType, ParameterMode.ReturnValue) },
            }, null);
            return concat.Invoke(args);
        }
    }
}
