// Stand-in for SQL Server's System.Data.SqlClient over SQLite: bulk copy of a DataTable into a table,
// done as parameterised INSERTs. Source column i goes to destination column i (SqlBulkCopy's default
// without column mappings); an identity (INTEGER PRIMARY KEY) column is filled by the database unless
// KeepIdentity is set.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    [Flags]
    public enum SqlBulkCopyOptions { Default = 0, KeepIdentity = 1 }

    public sealed class SqlBulkCopy : IDisposable
    {
        private readonly SqlConnection connection;
        private readonly SqlTransaction transaction;
        private readonly SqlBulkCopyOptions options;

        public SqlBulkCopy(SqlConnection connection) : this(connection, SqlBulkCopyOptions.Default, null) { }

        public SqlBulkCopy(SqlConnection connection, SqlBulkCopyOptions copyOptions, SqlTransaction externalTransaction)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            options = copyOptions;
            transaction = externalTransaction;
        }

        public string DestinationTableName { get; set; }
        /// <summary>
        /// Stored but never read, so no timeout is applied here, whereas SqlBulkCopy aborts a copy
        /// that runs longer than this many seconds (0 meaning no limit).
        /// </summary>
        public int BulkCopyTimeout { get; set; } = 30;
        /// <summary>
        /// Runs the synchronous copy on a thread-pool thread, unlike SqlBulkCopy, whose
        /// WriteToServerAsync does its own asynchronous I/O.
        /// </summary>
        public Task WriteToServerAsync(DataTable table) => Task.Run(() => WriteToServer(table));

        public void WriteToServer(DataTable table)
        {
            string target = TSqlRules.ObjectName(DestinationTableName ?? throw new InvalidOperationException("DestinationTableName must be set."));
            var destination = new List<(string Name, bool Identity)>();
            using (var info = connection.Inner.CreateCommand())
            {
                info.Transaction = transaction?.Inner;
                info.CommandText = "SELECT name, pk = 1 AND lower(type) = 'integer' FROM pragma_table_info(@t)";
                info.Parameters.AddWithValue("@t", target);
                using var reader = info.ExecuteReader();
                while (reader.Read()) destination.Add((reader.GetString(0), reader.GetInt64(1) == 1));
            }
            if (destination.Count == 0) throw new SqlException($"Cannot access destination table '{DestinationTableName}'.", 208);
            if (table.Columns.Count > destination.Count)
                throw new SqlException($"The given ColumnMapping does not match up with any column in the source or destination ({DestinationTableName}).", 50000);
            var pairs = Enumerable.Range(0, table.Columns.Count).Select(i => (Source: i, Dest: destination[i].Name)).ToList();
            if ((options & SqlBulkCopyOptions.KeepIdentity) == 0)
                pairs.RemoveAll(p => destination.Any(d => d.Identity && d.Name == p.Dest));

            var own = transaction == null ? connection.Inner.BeginTransaction() : null;
            try
            {
                using var insert = connection.Inner.CreateCommand();
                insert.Transaction = transaction?.Inner ?? own;
                insert.CommandText = $"INSERT INTO \"{target}\" ({string.Join(", ", pairs.Select(p => "\"" + p.Dest + "\""))}) VALUES ({string.Join(", ", pairs.Select((p, i) => "@p" + i))})";
                var sqlParams = pairs.Select((p, i) => insert.Parameters.Add(new SqliteParameter("@p" + i, null))).ToList();
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    for (int i = 0; i < pairs.Count; i++) sqlParams[i].Value = SqlTypeMap.ToSqlite(row[pairs[i].Source]);
                    insert.ExecuteNonQuery();
                }
                own?.Commit();
            }
            catch (SqliteException ex)
            {
                own?.Rollback();
                throw TSqlBatch.Wrap(ex, "bulk copy into " + DestinationTableName, null);
            }
            finally
            {
                own?.Dispose();
            }
        }

        /// <summary>
        /// Empty body; like SqlBulkCopy, it leaves open a connection that the caller passed in.
        /// </summary>
        public void Close() { }

        void IDisposable.Dispose() => Close();
    }
}
