/*
 * Extends ForeignKeyHolder so that a ForeignField lookup missing the cache queries SQL Server and
 * caches any non-null answer. Queries run on the given connection, or on a transaction's
 * connection enlisted in that transaction. Lookups by table and column name keep the base
 * cache-only behaviour.
 */
using MELDADEX.Communication.Core.Models.Field;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Core.Helpers
{
    public class SQLForeignKeyHolder : ForeignKeyHolder
    {
        public SQLForeignKeyHolder(SqlConnection connection)
        {
            Connection = connection;
        }
        public SQLForeignKeyHolder(SqlTransaction transaction)
        {
            Transaction = transaction;
            Connection = transaction.Connection;
        }

        public SqlConnection Connection { get; }
        public SqlTransaction Transaction { get; }

        protected override object OnGetForeignKey(ForeignField foreignField, string keyValue)
        {
            // A SyncGuid reference returning ID with key 0 resolves to null at once, with no query
            // and nothing cached.
            if (foreignField.ReferenceColumn == "SyncGuid" && foreignField.ReferenceReturn == "ID" && int.TryParse(keyValue, out var intValue) && intValue == 0)
            {
                return null;
            }

            var key = BuildKey(foreignField.ReferenceTable, foreignField.ReferenceReturn, keyValue);

            if (ContainsKey(key))
            {
                return this[key];
            }

            // The async query runs on a thread-pool thread while the caller blocks on its result.
            var result = Task.Run(async () => await GetForeignKeyFromDatabase(foreignField, keyValue)).GetAwaiter().GetResult();
            // Null, from no row or a swallowed error, is not cached, so that key is queried again
            // next time; a DBNull from a NULL column is cached.
            if (result != null)
            {
                Add(key, result);

                return result;
            }

            return null;
        }

        private async Task<object> GetForeignKeyFromDatabase(ForeignField foreignField, string keyValue)
        {
            try
            {
                var fieldQuery = GetFieldQuery(foreignField, keyValue);
                using (var cmd = new SqlCommand(fieldQuery, Connection))
                {
                    if (Transaction != null)
                    {
                        cmd.Transaction = Transaction;
                    }

                    // A null key is sent as an empty string.
                    cmd.Parameters.AddWithValue("@keyValue", keyValue ?? string.Empty);

                    return await cmd.ExecuteScalarAsync();
                }
            }
            catch { }
            return null;
        }

        private string GetFieldQuery(ForeignField foreignField, string keyValue)
        {
            if (!string.IsNullOrEmpty(foreignField.CustomSelectQuery))
            {
                // Quotes around the placeholder are removed so it becomes a parameter: "WHERE Code
                // = N'{0}'" becomes "WHERE Code = @keyValue".
                var customQuery = foreignField.CustomSelectQuery
                    .Replace("N'{0}'", "{0}")
                    .Replace("'{0}'", "{0}");
                return string.Format(customQuery, "@keyValue");
            }
            // The key is negated as a decimal, so key "5" finds the row whose ReferenceReturn is
            // -5.
            if (foreignField.Operator == Framework.Enums.SqlDbOperator.Negative)
                return "SELECT TOP (1) [" + foreignField.ReferenceColumn + "] FROM [" + foreignField.ReferenceTable + "] WHERE [" + foreignField.ReferenceReturn + "] = -(CONVERT(decimal(38, 10), @keyValue))";

            return "SELECT TOP (1) [" + foreignField.ReferenceColumn + "] FROM [" + foreignField.ReferenceTable + "] WHERE [" + foreignField.ReferenceReturn + "] = @keyValue";
        }
    }
}
