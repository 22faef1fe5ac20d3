// Stand-in for Z.EntityFramework.Plus.EF6 (batch delete), written from the project's callers:
// query.Delete() and await query.DeleteFromQueryAsync() remove the rows the query selects with a
// DELETE sent straight to the database, outside the change tracker and without SaveChanges.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Z.EntityFramework.Plus
{
    public static class BatchDeleteExtensions
    {
        private const int RowsPerStatement = 500;

        /// <summary>Deletes the rows the query selects; returns the number of rows deleted.</summary>
        public static int Delete<T>(this IQueryable<T> query) where T : class
        {
            var context = ContextOf(query);
            // Unlike the library, which sends one DELETE built from the query's own SQL without
            // loading anything, this stub first reads every selected row untracked and then
            // deletes by key. Rows whose keys were read are removed even if they stop matching the
            // filter before the DELETE runs.
            var rows = query.AsNoTracking().ToList();
            int deleted = 0;
            foreach (var command in Commands(context, rows))
                deleted += context.ExecuteStoreCommand(command.Item1, command.Item2);
            return deleted;
        }

        /// <summary>Async form of <see cref="Delete{T}"/>.</summary>
        public static async Task<int> DeleteFromQueryAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            var context = ContextOf(query);
            var rows = await query.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
            int deleted = 0;
            foreach (var command in Commands(context, rows))
                deleted += await context.ExecuteStoreCommandAsync(command.Item1, cancellationToken, command.Item2).ConfigureAwait(false);
            return deleted;
        }

        // The ObjectContext behind a LINQ to Entities query (DbQuery<T> keeps it in an internal query).
        private static ObjectContext ContextOf<T>(IQueryable<T> query)
        {
            var objectQuery = query as ObjectQuery;
            if (objectQuery == null)
            {
                var internalQuery = typeof(DbQuery<T>).GetProperty("InternalQuery", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(query as DbQuery<T>);
                objectQuery = internalQuery?.GetType().GetProperty("ObjectQuery", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(internalQuery) as ObjectQuery;
            }
            if (objectQuery == null)
                throw new NotSupportedException("Delete needs a LINQ to Entities query, not " + query.GetType().Name);
            return objectQuery.Context;
        }

        // One DELETE per block of rows, matched on the key columns of the entity's table.
        private static IEnumerable<Tuple<string, object[]>> Commands<T>(ObjectContext context, List<T> rows)
        {
            if (rows.Count == 0) yield break;
            var workspace = context.MetadataWorkspace;
            var clrTypes = (ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace);
            var objectType = workspace.GetItems<EntityType>(DataSpace.OSpace).Single(e => clrTypes.GetClrType(e) == typeof(T));
            var setMapping = workspace.GetItems<EntityContainerMapping>(DataSpace.CSSpace).Single().EntitySetMappings
                .Single(m => m.EntitySet.ElementType.Name == objectType.Name);
            var fragment = setMapping.EntityTypeMappings.Single().Fragments.Single();
            var table = fragment.StoreEntitySet;
            string tableName = Quote((string)table.MetadataProperties["Table"].Value ?? table.Name);
            var schema = (string)table.MetadataProperties["Schema"].Value;
            if (!string.IsNullOrEmpty(schema)) tableName = Quote(schema) + "." + tableName;

            var keys = setMapping.EntitySet.ElementType.KeyMembers.Select(k => new
            {
                Property = typeof(T).GetProperty(k.Name),
                Column = Quote(fragment.PropertyMappings.OfType<ScalarPropertyMapping>().Single(p => p.Property.Name == k.Name).Column.Name)
            }).ToList();

            var storeCommand = ((EntityConnection)context.Connection).StoreConnection.CreateCommand();
            for (int start = 0; start < rows.Count; start += RowsPerStatement)
            {
                var sql = new StringBuilder("DELETE FROM ").Append(tableName).Append(" WHERE ");
                var parameters = new List<object>();
                foreach (var row in rows.Skip(start).Take(RowsPerStatement))
                {
                    if (parameters.Count > 0) sql.Append(" OR ");
                    sql.Append('(');
                    for (int k = 0; k < keys.Count; k++)
                    {
                        DbParameter parameter = storeCommand.CreateParameter();
                        parameter.ParameterName = "p" + parameters.Count;
                        parameter.Value = keys[k].Property.GetValue(row) ?? DBNull.Value;
                        // Names are quoted with double quotes and parameters are written as :p0,
                        // :p1 and so on, a form the store provider must accept. The library
                        // instead writes SQL for whichever provider is in use.
                        sql.Append(k > 0 ? " AND " : "").Append(keys[k].Column).Append(" = :").Append(parameter.ParameterName);
                        parameters.Add(parameter);
                    }
                    sql.Append(')');
                }
                yield return Tuple.Create(sql.ToString(), parameters.ToArray());
            }
        }

        private static string Quote(string name) => "\"" + name + "\"";
    }
}
