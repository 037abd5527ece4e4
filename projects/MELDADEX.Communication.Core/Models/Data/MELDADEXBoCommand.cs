/*
 * Applies a change either as a prepared SqlCommand or as rows in Data consumed by MainQuery. With
 * Command set, ExecuteAsync hands it to DataHelpers on the connection or transaction. Otherwise it
 * creates a uniquely named temp table matching Data's columns and bulk copies Data into it. It
 * then runs MainQuery with that name in place of {0} and drops the table in the same batch, all on
 * one connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Core.Models.Data
{
    public class MELDADEXBoCommand
    {
        public MELDADEXBoCommand(Job jobTemplate, string mainQuery)
        {
            JobTemplate = jobTemplate;
            MainQuery = mainQuery;
        }

        public MELDADEXBoCommand(SqlCommand command)
        {
            Command = command;
        }

        public string MainQuery { get; }
        public Job JobTemplate { get; }
        public DataTable Data { get; set; }
        public int CommandTimeout { get; set; }
        public SqlCommand Command { get; set; }

        public Task ExecuteAsync(SqlConnection connection)
        {
            return ExecuteAsync(connection, null);
        }

        public Task ExecuteAsync(SqlTransaction transaction)
        {
            return ExecuteAsync(null, transaction);
        }

        private string BuildCreateTableQuery(string boCommandTempTable)
        {
            var columns = (from DataColumn o in Data.Columns select $"[{o.ColumnName}] [{SqlValueHelper.GetSqlDbType(o.DataType)}]").ToList();

            return "CREATE TABLE " + boCommandTempTable + "(" + string.Join(",", columns) + ")";
        }

        private string BuildMainQuery(string boCommandTempTable)
        {
            // MainQuery is a format string, so literal braces in it must be doubled.
            return string.Format(MainQuery, boCommandTempTable);
        }

        private async Task ExecuteAsync(SqlConnection connection, SqlTransaction transaction)
        {
            // A set Command takes priority, and Data and MainQuery are then ignored.
            if (Command != null)
            {
                if (transaction != null)
                    await DataHelpers.ExecuteNonQueryAsync(transaction, Command);
                else
                    await DataHelpers.ExecuteNonQueryAsync(connection, Command);
                return;
            }
            await Task.Run(() =>
            {
                var command = new SqlCommand
                {
                    Connection = connection,
                    CommandTimeout = CommandTimeout
                };
                SqlBulkCopy bulkCopy = null;
                try
                {
                    if (transaction != null)
                    {
                        // With a transaction the connection argument is null, so the command and
                        // the bulk copy both use and enlist in the transaction's connection.
                        command.Connection = transaction.Connection;
                        command.Transaction = transaction;
                        bulkCopy = new SqlBulkCopy(transaction.Connection, SqlBulkCopyOptions.Default, transaction);
                    }
                    else
                    {
                        bulkCopy = new SqlBulkCopy(connection);
                    }

                    // The # prefix makes a session-local temp table visible only on this
                    // connection; hyphens are removed from the Guid.
                    var boCommandTempTable = $"#boCommandTable_{JobTemplate.Table}_{Guid.NewGuid()}".Replace("-", string.Empty);

                    command.CommandText = BuildCreateTableQuery(boCommandTempTable);
                    command.ExecuteNonQuery();

                    // CommandTimeout defaults to 0, meaning no time limit for both the command and
                    // the bulk copy.
                    bulkCopy.BulkCopyTimeout = CommandTimeout;
                    bulkCopy.DestinationTableName = boCommandTempTable;
                    bulkCopy.WriteToServer(Data);
                    bulkCopy.Close();

                    // No separator is added before DROP, so MainQuery must end in whitespace or a
                    // semicolon.
                    command.CommandText = BuildMainQuery(boCommandTempTable) + "DROP TABLE " + boCommandTempTable;
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // Runs even when a step throws, so the bulk copy is closed and the command
                    // disposed.
                    bulkCopy?.Close();
                    command.Dispose();
                }
            });
        }
    }
}
