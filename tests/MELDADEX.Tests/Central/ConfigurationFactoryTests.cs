using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Data.Factories;
using MELDADEX.Central.Data.Models;
using MELDADEX.Framework.Arguments;
using Xunit;

namespace MELDADEX.Tests.Central
{
    // Runs on the SQL Server stand-in (stubs/SqlClient) against seeded store databases.
    public class ConfigurationFactoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this default data folder is in place
        /// before each test body runs. A value already present is left alone.
        /// </summary>
        public ConfigurationFactoryTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "meldadex-sqldata"));
            }
        }

        [Fact]
        public async Task Central_mode_settings_are_written_to_and_read_back_from_the_ConfigurationExt_xml()
        {
            var connectionString = SqlDatabaseSeeder.CreateFromSchema("CentralSettings" + Guid.NewGuid().ToString("N"), "store");
            var factory = new ConfigurationFactory();
            factory.Initialize(new MELDADEXSqlFactoryInitArgument { ConnectionString = connectionString });

            // On a freshly seeded database, asking with isForceCentralMode: true is expected to
            // report CentralMode as true.
            Assert.True((await factory.GetMELDADEXCentralModel(isForceCentralMode: true)).CentralMode);

            await factory.SetMELDADEXCentralModel(new MELDADEXCentralModel { CentralMode = true, ServerURL = "https://central:5001", HubURL = "http://localhost:5100", CodeRandomWeightEAN13 = "29" });
            // The second write changes ServerURL to port 5002 and sets IsForceUpdate. The
            // assertions below expect these values, read through the static overload that takes a
            // connection string, to replace those of the first write.
            await factory.SetMELDADEXCentralModel(new MELDADEXCentralModel { CentralMode = true, ServerURL = "https://central:5002", HubURL = "http://localhost:5100", IsForceUpdate = true, CodeRandomWeightEAN13 = "29" });
            var model = await ConfigurationFactory.GetMELDADEXCentralModel(connectionString);

            Assert.True(model.CentralMode);
            Assert.True(model.IsForceUpdate);
            // DoNotAllowNegativeTendering was never set in either write, so it is expected to read
            // back as false.
            Assert.False(model.DoNotAllowNegativeTendering);
            Assert.Equal("https://central:5002", model.ServerURL);
            Assert.Equal("http://localhost:5100", model.HubURL);
            Assert.Equal("29", model.CodeRandomWeightEAN13);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // A single ConfigurationExt row after two writes shows the second write replaced
                // the stored settings rather than adding a row. COUNT is read through
                // Convert.ToInt64, hence the 1L.
                Assert.Equal(1L, Convert.ToInt64(new SqlCommand("SELECT COUNT(1) FROM [ConfigurationExt]", connection).ExecuteScalar()));
            }
        }

        [Fact]
        public async Task StoreFactory_lists_only_the_active_stores_of_a_seeded_store_database()
        {
            var connectionString = SqlDatabaseSeeder.CreateFromSchema("ActiveStores" + Guid.NewGuid().ToString("N"), "store");
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // One command is reused for all three rows, so its parameters are cleared and
                // added again on each pass.
                var insert = new SqlCommand("INSERT INTO [Store] ([StoreCode], [Inactive]) VALUES (@code, @inactive)", connection);
                foreach (var (code, inactive) in new[] { ("A", false), ("B", true), ("C", false) })
                {
                    insert.Parameters.Clear();
                    insert.Parameters.AddWithValue("@code", code);
                    insert.Parameters.AddWithValue("@inactive", inactive);
                    insert.ExecuteNonQuery();
                }
            }
            var factory = new StoreFactory();
            factory.Initialize(new MELDADEXSqlFactoryInitArgument { ConnectionString = connectionString });

            // Store B is the inactive one. The expected ids 1 and 3 assume the seeded Store table
            // starts empty and numbers rows 1, 2, 3 in insert order. OrderBy makes the check
            // ignore the order the factory returns them in.
            Assert.Equal(new[] { 1, 3 }, (await factory.GetActiveStores()).OrderBy(id => id));
        }
    }
}
