using System;
using System.Data.SqlClient;
using System.IO;
using MELDADEX.Central.Communication.Assistant.Helpers;
using MELDADEX.Central.Communication.Context;
using Xunit;

namespace MELDADEX.Tests.Assistant
{
    // Runs on the SQL Server stand-in (stubs/SqlClient), on a store database seeded from its store schema.
    public class DatabasePreparationQueriesTests
    {
        private static SqlConnection OpenStoreDatabase()
        {
            // MELDADEX_SQL_DATA is set to a temp folder only when it is empty, so a value chosen
            // outside the test run is kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            }

            // The GUID suffix gives every call its own database name, so tests never share rows.
            var connection = new SqlConnection(SqlDatabaseSeeder.CreateFromSchema("AssistantPrepare" + Guid.NewGuid().ToString("N"), "store"));
            connection.Open();
            return connection;
        }

        [Fact]
        public void Store_configuration_check_refuses_a_database_whose_store_id_is_zero()
        {
            using var connection = OpenStoreDatabase();

            new SqlCommand("INSERT INTO [dbo].[Configuration] ([StoreID], [CompanyName]) VALUES (0, 'Store')", connection).ExecuteNonQuery();
            // With StoreID 0 the check returns the text "INVALID STORE ID". Once StoreID is 7 it
            // yields no value at all, which ExecuteScalar reports as null.
            Assert.Equal("INVALID STORE ID", new SqlCommand(DatabasePreparationQueries.CheckStoreConfiguration, connection).ExecuteScalar());

            new SqlCommand("UPDATE [dbo].[Configuration] SET [StoreID] = 7", connection).ExecuteNonQuery();
            Assert.Null(new SqlCommand(DatabasePreparationQueries.CheckStoreConfiguration, connection).ExecuteScalar());
        }

        [Fact]
        public void Worksheet_update_adds_the_store_id_to_an_older_job_table_that_holds_rows()
        {
            using var connection = OpenStoreDatabase();

            // This builds the older table layout without a StoreID column and adds one row, so the
            // script has to add the column to a table that already holds data.
            new SqlCommand("CREATE TABLE [dbo].[WorksheetStoreJob] ([ID] [int] IDENTITY(1,1) NOT NULL, [WorksheetStoreID] [int] NOT NULL, [WorksheetStyle] [int] NOT NULL)", connection).ExecuteNonQuery();
            new SqlCommand("INSERT INTO [dbo].[WorksheetStoreJob] ([WorksheetStoreID], [WorksheetStyle]) VALUES (3, 1)", connection).ExecuteNonQuery();
            new SqlCommand(SQLScripts.WorksheetStoreJob, connection).ExecuteNonQuery();

            // The existing row is expected to get StoreID 0. Convert.ToInt32 accepts whichever
            // integer type the provider returns.
            Assert.Equal(0, Convert.ToInt32(new SqlCommand("SELECT [StoreID] FROM [dbo].[WorksheetStoreJob] WHERE [WorksheetStoreID] = 3", connection).ExecuteScalar()));
        }
    }
}
