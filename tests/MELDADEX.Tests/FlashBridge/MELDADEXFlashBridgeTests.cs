/*
 * Tests queuing into the flash bridge's per-store vault and how the vault stores its config.
 * NewBridge first sets up what the bridge checks before it queues: a held mutex under the store's
 * bridge-app name and an executable file at the expected path. It then points the static vault and
 * log folders at a fresh temp folder and initializes the bridge for that store. Each test opens
 * its own vault over the same folder to read back what was written, and deletes the folder
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using MELDADEX.Central.FlashBridge;
using MELDADEX.Central.FlashBridge.Arguments;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;
using Xunit;

namespace MELDADEX.Tests.FlashBridge
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters here because NewBridge
    /// rewrites the static Constants.VaultFolder and LogFolder.
    /// </summary>
    [Collection("FlashBridge")]
    public class MELDADEXFlashBridgeTests
    {
        // Held for the whole run: the bridge's start check (3 s after each add) sees a running bridge
        // app for the store and leaves the database and Process.Start alone.
        private static readonly List<Mutex> bridgeAppsAlive = new List<Mutex>();

        /// <summary>
        /// Only builds a unique path under the temp folder; nothing here creates the folder.
        /// </summary>
        internal static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "meldadex-flashbridge-" + Guid.NewGuid().ToString("N"));
        }

        internal static MELDADEXFlashBridge NewBridge(int storeId, string vaultFolder)
        {
            // The mutex is requested as owned and kept in the static list, so it stays reachable
            // for the rest of the run; the lock guards the shared list.
            lock (bridgeAppsAlive) bridgeAppsAlive.Add(new Mutex(true, Constants.GetBridgeAppName(storeId)));
            // The library starts FlashBridgeApplication/<app>.exe beside its own assembly and refuses to queue
            // without it: a placeholder file stands for the installed app.
            var appPath = Path.Combine(Path.GetDirectoryName(typeof(MELDADEXFlashBridge).Assembly.Location), Constants.BridgeAppFolderPath, Constants.GetBridgeAppName() + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(appPath));
            // An existing file is left as it is, so repeated calls write it only once.
            if (!File.Exists(appPath)) File.WriteAllBytes(appPath, Array.Empty<byte>());

            // Both folders end in a separator, the form the programs pass, and are set before the
            // bridge is created because they are static rather than per bridge.
            Constants.VaultFolder = vaultFolder + Path.DirectorySeparatorChar;
            Constants.LogFolder = Path.Combine(vaultFolder, "Logs") + Path.DirectorySeparatorChar;
            var bridge = new MELDADEXFlashBridge();
            // The store ID here must match the one the test later gives OpenVault, because the
            // test reads back that store's vault.
            bridge.Initialize(new MELDADEXFlashBridgeInitArgument { ConnectionString = "Data Source=.;Initial Catalog=FlashBridgeTestStore;Integrated Security=True", StoreID = storeId });
            return bridge;
        }

        /// <summary>
        /// A separate vault object with a fresh ComponentID over the same folder, so assertions
        /// read what reached storage for that store.
        /// </summary>
        internal static MELDADEXFlashBridgeVault OpenVault(int storeId, string vaultFolder)
        {
            var vault = new MELDADEXFlashBridgeVault();
            vault.Initialize(new MELDADEXVaultInitArgument { Config = new MELDADEXVaultConfig { ComponentID = Guid.NewGuid(), ConnectionString = Constants.GetVaultConnectionString(storeId) }, Location = vaultFolder });
            return vault;
        }

        /// <summary>
        /// One InsertOrUpdate job on the Item table whose SyncGuid field is flagged as the sync
        /// key; the GlobalCatalog assertions read that table name and GUID back.
        /// </summary>
        internal static BusinessObject NewItem(string name, Guid syncGuid, string price)
        {
            return new BusinessObject
            {
                Name = name,
                Jobs = new JobCollection
                {
                    new Job
                    {
                        Name = "Item", Table = "Item", Operation = JobOperation.InsertOrUpdate,
                        Fields = new FieldCollection
                        {
                            new Field { Name = "SyncGuid", Value = syncGuid.ToString(), IsSyncKey = true },
                            new Field { Name = "Price", Value = price }
                        }
                    }
                }
            };
        }

        [Fact]
        public void Bridge_app_counts_as_alive_only_while_it_holds_its_mutex()
        {
            // Created without requesting ownership, so the assertion shows that the named mutex
            // merely existing is enough for IsAlive; no bridge in this class uses store 4101.
            using (new Mutex(false, Constants.GetBridgeAppName(4101)))
            {
                Assert.True(Constants.IsAlive(4101));
            }
            // After Dispose no handle keeps the name, so the same check reports false.
            Assert.False(Constants.IsAlive(4101));
        }

        [Fact]
        public async Task Queues_business_objects_and_commands_into_the_store_vault()
        {
            var folder = NewFolder();
            try
            {
                var bridge = NewBridge(7, folder);
                var itemGuid = Guid.NewGuid();
                var commandGuid = Guid.NewGuid();

                await bridge.AddJobToHolder(NewItem("Item", itemGuid, "2.50"), Destination.GlobalCatalog);
                await bridge.AddJobToHolder(new BusinessObject { Name = "Empty", Jobs = new JobCollection() }, Destination.Central);
                await bridge.AddCommandToHolder("UpdateTransferOrder", new BusinessCommandParameter(), Destination.Central, commandGuid);

                var entries = OpenVault(7, folder).GetAll<BusinessObjectHolder>().ToList();
                // Three adds but two entries: the business object with an empty job collection is
                // expected not to be queued, while the item and the command are.
                Assert.Equal(2, entries.Count);

                var item = entries.Single(o => o.DataRootType == DataRootType.BusinessObject);
                Assert.Equal("Item", item.BoName);
                // Source records the store the bridge was initialized with.
                Assert.Equal(7, item.Source);
                Assert.True(item.Destination.IsGlobalCatalog);
                // The GlobalCatalog entity comes from the first job's table and SyncGuid field.
                var entity = item.Destination.GetGlobalCatalogEntity();
                Assert.Equal("Item", entity.TableName);
                Assert.Equal(itemGuid, entity.SyncGuid);
                // Data is kept as a data string that ParseDataString turns back into jobs, checked
                // here down to the Price field.
                Assert.Equal("2.50", BusinessObject.ParseDataString(item.Data).Jobs[0].Fields.Single(o => o.Name == "Price").Value);

                var command = entries.Single(o => o.SyncGuid == commandGuid);
                Assert.Equal(DataRootType.Command, command.DataRootType);
                Assert.Equal("UpdateTransferOrder", command.BoName);
                // The command's Data is compressed, so it is decompressed before the command name
                // is looked for.
                Assert.Contains("UpdateTransferOrder", DataStringHelper.Decompress(command.Data));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Config_is_stored_compressed_and_read_back_plain()
        {
            var folder = NewFolder();
            try
            {
                var connectionString = "Data Source=.;Initial Catalog=Store3;Integrated Security=True";
                var vault = OpenVault(3, folder);

                var config = new MELDADEXFlashBridgeConfig { ConnectionString = connectionString, HubUrl = "http://127.0.0.1:5000", CurrentDestination = new Destination(3) };
                vault.Insert(config);
                config.HubUrl = "http://127.0.0.1:5001";
                // Update after Insert must replace the one document, which the Single call below
                // relies on.
                vault.Update(config);

                // Opens the vault file directly in shared mode, bypassing the vault class, to see
                // the stored form of the fields.
                using (var db = new LiteDatabase(new ConnectionString(Path.Combine(folder, Constants.GetVaultConnectionString(3))) { Connection = ConnectionType.Shared }))
                {
                    var stored = db.GetCollection(nameof(MELDADEXFlashBridgeConfig)).FindAll().Single()["ConnectionString"].AsString;
                    // The raw value differs from the input and decompresses back to it, so the
                    // connection string is compressed on write.
                    Assert.NotEqual(connectionString, stored);
                    Assert.Equal(connectionString, DataStringHelper.Decompress(stored));
                }

                // A new vault instance reads the value already decompressed, together with the
                // updated HubUrl.
                var read = OpenVault(3, folder).GetFirst<MELDADEXFlashBridgeConfig>();
                Assert.Equal(connectionString, read.ConnectionString);
                Assert.Equal("http://127.0.0.1:5001", read.HubUrl);
                // The destination converts back to the store number it was built from.
                Assert.Equal(3, (int)read.CurrentDestination);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
