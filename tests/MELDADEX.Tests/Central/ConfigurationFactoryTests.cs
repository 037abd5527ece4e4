using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using MELDADEX.Central.Data.Factories;
using MELDADEX.Central.Data.Models;
using MELDADEX.Framework.Arguments;
using Xunit;

namespace MELDADEX.Tests.Central
{
    // Runs on the SQL Server stand-in (stubs/SqlClient): each Initial Catalog is <name>.db in MELDADEX_SQL_DATA.
    public class ConfigurationFactoryTests
    {
        [Fact]
        public async Task Central_mode_settings_are_written_to_and_read_back_from_the_ConfigurationExt_xml()
        {
            var folder = Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "meldadex-sqldata");
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", folder);
            }
            var catalog = "CentralSettings" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, catalog + ".db"), Array.Empty<byte>());
            var connectionString = "Data Source=localhost;Initial Catalog=" + catalog + ";Integrated Security=True";
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                new SqlCommand("CREATE TABLE [dbo].[ConfigurationExt] ([ID] [int] IDENTITY(1,1) NOT NULL, [XmlData] [xml] NULL)", connection).ExecuteNonQuery();
            }
            var factory = new ConfigurationFactory();
            factory.Initialize(new MELDADEXSqlFactoryInitArgument { ConnectionString = connectionString });

            Assert.True((await factory.GetMELDADEXCentralModel(isForceCentralMode: true)).CentralMode);

            await factory.SetMELDADEXCentralModel(new MELDADEXCentralModel { CentralMode = true, ServerURL = "https://central:5001", HubURL = "http://localhost:5100", CodeRandomWeightEAN13 = "29" });
            await factory.SetMELDADEXCentralModel(new MELDADEXCentralModel { CentralMode = true, ServerURL = "https://central:5002", HubURL = "http://localhost:5100", IsForceUpdate = true, CodeRandomWeightEAN13 = "29" });
            var model = await ConfigurationFactory.GetMELDADEXCentralModel(connectionString);

            Assert.True(model.CentralMode);
            Assert.True(model.IsForceUpdate);
            Assert.False(model.DoNotAllowNegativeTendering);
            Assert.Equal("https://central:5002", model.ServerURL);
            Assert.Equal("http://localhost:5100", model.HubURL);
            Assert.Equal("29", model.CodeRandomWeightEAN13);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Assert.Equal(1L, Convert.ToInt64(new SqlCommand("SELECT COUNT(1) FROM [ConfigurationExt]", connection).ExecuteScalar()));
            }
        }
    }
}
