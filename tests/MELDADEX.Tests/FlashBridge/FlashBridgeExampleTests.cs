/*
 * Runs the FlashBridge example's item SQL against a freshly seeded store database. The test
 * applies the generated commands twice with the same SyncGuid and two prices, then reads the row
 * back.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using MELDADEX.Central.Communication.Generators;
using Xunit;

namespace MELDADEX.Tests.FlashBridge
{
    public class FlashBridgeExampleTests
    {
        // The example's queued item, as a store's BO processor applies it: insert first, update after.
        [Fact]
        public void The_example_item_gives_SQL_that_a_store_database_applies()
        {
            // An unset or empty MELDADEX_SQL_DATA is replaced with a temp folder. A value already
            // in the environment is kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            }
            var connectionString = SqlDatabaseSeeder.CreateFromSchema("ExampleStore" + Guid.NewGuid().ToString("N"), "store");
            var syncGuid = Guid.NewGuid();

            using var connection = new SqlConnection(connectionString);
            connection.Open();
            // Both rounds use one SyncGuid. The second round must update the row made by the
            // first.
            foreach (var price in new[] { "4.99", "9.50" })
            {
                foreach (var command in new MELDEZOClientSqlGenerator().GenerateCommand(FlashBridgeExample.Program.NewItem("Item price", syncGuid, price)))
                {
                    // The generated commands carry no connection, so each one is attached to the
                    // open one before it runs.
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                }
            }

            using var query = new SqlCommand("SELECT COUNT(*), MAX(Price) FROM Item WHERE SyncGuid = @SyncGuid", connection);
            query.Parameters.AddWithValue("@SyncGuid", syncGuid);
            using var reader = query.ExecuteReader();
            Assert.True(reader.Read());
            // A count of 1 with price 9.50 shows that the second round updated the existing row
            // rather than adding a new one.
            Assert.Equal(1, Convert.ToInt32(reader.GetValue(0)));
            Assert.Equal(9.50m, Convert.ToDecimal(reader.GetValue(1)));
        }
    }
}
