using System;
using System.Data.SqlClient;
using System.IO;
using MELDADEX.Central.Communication.Assistant.Helpers;
using Xunit;

namespace MELDADEX.Tests.Assistant
{
    // Runs on the SQL Server stand-in (stubs/SqlClient), on a store database seeded from its store schema.
    public class DatabasePreparationQueriesTests
    {
        [Fact]
        public void Store_configuration_check_refuses_a_database_whose_store_id_is_zero()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            }

            var connectionString = SqlDatabaseSeeder.CreateFromSchema("AssistantPrepare" + Guid.NewGuid().ToString("N"), "store");
            using var connection = new SqlConnection(connectionString);
            connection.Open();

            new SqlCommand("INSERT INTO [dbo].[Configuration] ([StoreID], [CompanyName]) VALUES (0, 'Store')", connection).ExecuteNonQuery();
            Assert.Equal("INVALID STORE ID", new SqlCommand(DatabasePreparationQueries.CheckStoreConfiguration, connection).ExecuteScalar());

            new SqlCommand("UPDATE [dbo].[Configuration] SET [StoreID] = 7", connection).ExecuteNonQuery();
            Assert.Null(new SqlCommand(DatabasePreparationQueries.CheckStoreConfiguration, connection).ExecuteScalar());
        }
    }
}
