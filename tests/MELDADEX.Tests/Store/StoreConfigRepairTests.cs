/*
 * Checks that the hub config manager can take a hub file holding only an address, port,
 * destination and database, and repair it in place from that database. The test writes the minimal
 * JSON into its own temporary folder, then validates, repairs and validates again. It then reloads
 * the file and checks the hub and its four sub-service configs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using Newtonsoft.Json;
using Xunit;

namespace MELDADEX.Tests.Store
{
    public class StoreConfigRepairTests
    {
        // A hub config that names only its address and database: validation says what is missing, and the repair takes
        // the store from the database and adds the hub's ID, runtime config, services, central destination and vaults.
        [Fact]
        public async Task ValidateAndRepairConfigFile_CompletesABrokenHubConfig()
        {
            // Store ID 7 is written only into the database's configuration row, so finding 7 in
            // the repaired config shows the repair read it from there; the random suffix keeps
            // databases from separate runs apart.
            var database = StoreRun.CreateStoreDatabase("RepairStore" + Guid.NewGuid().ToString("N"), 7);
            var file = Path.Combine(Path.GetTempPath(), "meldadex-repair-" + Guid.NewGuid().ToString("N"), "MELDEZOStoreHub.config");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(new { Url = "https://127.0.0.1", Port = 7100, Destination = "0", MainDatabaseConnectionString = database }));
            var manager = new MELDEZOStoreConfigManager();

            // Before the repair, validation returns a non-empty text that names the missing
            // services.
            Assert.Contains("misses some of its services", manager.ValidateConfigFile(file, false));
            await manager.ValidateAndRepairConfigFile(file);
            // After the repair an empty string comes back, which is the passing result.
            Assert.Equal(string.Empty, manager.ValidateConfigFile(file));

            manager.Reload(file);
            var hub = manager.SpecificHubConfig;
            var services = new MELDADEXFlashServiceConfig[] { hub.InputGateways.Single(), hub.OutputGateways.Single(), hub.BoProcessors.Single(), hub.CustomService };
            Assert.Equal(7, hub.Destination.StoreID);
            Assert.NotEqual(Guid.Empty, hub.ComponentID);
            Assert.Equal("MELDADEX Store 7 Hub", hub.ServiceName);
            Assert.NotNull(hub.AdditionalSettings);
            // The sub-service ports follow the hub's 7100 in the order of the array: input 7101,
            // output 7102, BO processor 7103, custom 7104.
            Assert.Equal(new[] { 7101, 7102, 7103, 7104 }, services.Select(o => o.Port));
            Assert.All(services, o => Assert.NotEqual(Guid.Empty, o.ComponentID));
            Assert.All(services, o => Assert.Equal(7, o.CurrentDestination.StoreID));
            Assert.All(services, o => Assert.Equal(database, o.MainDatabaseConnectionString));
            // Same, not Equal: after the reload, every service holds the hub's one runtime config
            // object.
            Assert.All(services, o => Assert.Same(hub.RuntimeConfig, o.RuntimeConfig));
            Assert.True(hub.OutputGateways.Single().Destinations.Single().Destination.IsToCentral);
            // Two vaults: one for store 7 itself, and a second with store ID 0, the value the
            // file's Destination carried.
            Assert.Equal(new[] { 7, 0 }, hub.Vaults.Select(o => o.Destination.StoreID));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
