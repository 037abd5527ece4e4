/*
 * Example for the FlashBridge library (001), as a point-of-sale program would use it: initialise the
 * bridge for a store with a connection string to its store database (seeded from the SQL stand-in's
 * store schema when the database file is missing), queue two business objects and one command, wait
 * for the bridge's start check, and print what the store's vault holds. Given a hub URL, it first
 * saves central mode and that hub input gateway URL in the store database, as the store service does
 * after its handshake with central; the start check needs both before it starts the bridge app.
 * Usage: FlashBridgeExample [storeId] [initialCatalog] [hubUrl]   (defaults: 1 MELDADEXStore)
 */
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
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
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FlashBridgeExample
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            int storeId = args.Length > 0 ? int.Parse(args[0]) : 1;
            string catalog = args.Length > 1 ? args[1] : "MELDADEXStore";

            string connectionString = File.Exists(SqlDatabaseSeeder.DatabaseFile(catalog))
                ? new SqlConnectionStringBuilder { DataSource = "localhost", InitialCatalog = catalog, IntegratedSecurity = true }.ConnectionString
                : SqlDatabaseSeeder.CreateFromSchema(catalog, "store");
            Console.WriteLine($"Store {storeId}, database {SqlDatabaseSeeder.DatabaseFile(catalog)}");

            var bridge = MELDADEXFlashBridge.Instance;
            bridge.Initialize(new MELDADEXFlashBridgeInitArgument { ConnectionString = connectionString, StoreID = storeId });

            if (args.Length > 2)
            {
                await MELDEZODataManager.Instance.SetMELDADEXCentralModel(new MELDADEXCentralModel { CentralMode = true, HubURL = args[2] });
            }

            await bridge.AddJobToHolder(NewItem("Item price", Guid.NewGuid(), "4.99"), Destination.Central);
            // GlobalCatalog: the library fills the entity from the first job's table and SyncGuid.
            await bridge.AddJobToHolder(NewItem("Item description", Guid.NewGuid(), "9.50"), Destination.GlobalCatalog);
            await bridge.AddCommandToHolder("UpdateTransferOrder", new BusinessCommandParameter(), Destination.Central, Guid.NewGuid());

            // The start check runs 3 s after the last add (plus its own 1 s wait): it stores the config
            // (connection string and hub URL from the store database) and starts the bridge app.
            Thread.Sleep(5000);

            var vault = new MELDADEXFlashBridgeVault();
            vault.Initialize(new MELDADEXVaultInitArgument
            {
                Config = new MELDADEXVaultConfig { ComponentID = Guid.NewGuid(), ConnectionString = Constants.GetVaultConnectionString(storeId) },
                Location = Constants.VaultFolder
            });

            Console.WriteLine($"Vault {Path.Combine(Constants.VaultFolder, Constants.GetVaultConnectionString(storeId))}");
            var entries = vault.GetAll<BusinessObjectHolder>().OrderBy(o => o.Date).ToList();
            Console.WriteLine($"{entries.Count} queued package(s):");
            foreach (var entry in entries)
            {
                var gc = entry.Destination.IsGlobalCatalog ? $" entity {entry.Destination.GetGlobalCatalogEntity().TableName} {entry.Destination.GetGlobalCatalogEntity().SyncGuid}" : "";
                Console.WriteLine($"  {entry.Date:HH:mm:ss.fff} {entry.SyncGuid} {entry.DataRootType} \"{entry.BoName}\" from {entry.Source} to {entry.Destination}{gc}");
                Console.WriteLine($"    {DataStringHelper.Decompress(entry.Data)}");
            }

            var config = vault.GetFirst<MELDADEXFlashBridgeConfig>();
            Console.WriteLine(config == null
                ? "Config: none (the start check found no central mode or hub URL in the store database)"
                : $"Config: hub {config.HubUrl}, destination {config.CurrentDestination}, connection string {config.ConnectionString}");
            Console.WriteLine($"Log of the start check (and of the bridge app's launch): {Constants.LogFolder}");
            return 0;
        }

        public static BusinessObject NewItem(string name, Guid syncGuid, string price)
        {
            return new BusinessObject
            {
                Name = name,
                Jobs = new JobCollection
                {
                    new Job
                    {
                        Name = "Item",
                        Table = "Item",
                        Operation = JobOperation.InsertOrUpdate,
                        Fields = new FieldCollection
                        {
                            new Field { Name = "SyncGuid", Value = syncGuid.ToString(), Type = SqlDbType.UniqueIdentifier, IsSyncKey = true },
                            new Field { Name = "Price", Value = price, Type = SqlDbType.Money }
                        }
                    }
                }
            };
        }
    }
}
