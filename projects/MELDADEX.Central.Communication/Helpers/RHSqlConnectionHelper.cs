/*
 * Creates the SQL connections and commands the tools and extensions use, with one shared command
 * timeout for long-running synchronisation queries.
 */
using System.Data.SqlClient;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class RHSqlConnectionHelper
    {
        /// <summary>
        /// Command timeout in seconds.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 600;

        public static SqlConnection CreateSqlConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public static SqlCommand CreateCommand(SqlConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandTimeout = DEFAULT_TIMEOUT;
            return command;
        }
    }
}
