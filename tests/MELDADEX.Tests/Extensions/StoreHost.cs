/*
 * Builds a complete store side in one test process and wires its parts in a fixed order: the hub
 * config and config manager, then the logger, caches, vaults and flash context, then the hub, and
 * last the custom service. The hub is set up before any proxy, because every proxy made by
 * HubProxy targets StoreHub. Tests push packages in through SendCommand or Deliver, read results
 * back through SentToCentral, and reach the store database through Execute and Scalar. Each host
 * gets its own temp folder and database, named with a fresh GUID, so hosts do not share files or
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Logger;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Tests.Extensions
{
    // A store (StoreID 1) in this process, set up as the store service sets itself up: its hub config built and read back
    // by the Flash config manager, its vaults, event cache and flash context, a hub and a custom service. The custom
    // service (and the input gateway of InputGateway()) load the extensions with their own MEF loaders from the
    // Extensions/ and ApiExtensions/ folders the build fills in the store service's output. The hub proxy hands what it
    // sends to the hub's own Received in place of the gRPC channel, so what an extension sends to central ends, as in the
    // service, in the hub's central vault, where the output gateway picks it up.
    public sealed class StoreHost : IDisposable
    {
        /// <summary>
        /// The single store ID used for the Configuration row and for BuildAdditionalServiceConfig.
        /// </summary>
        public const int StoreID = 1;

        /// <summary>
        /// Five levels up from the test output folder. For example,
        /// &lt;root&gt;/tests/MELDADEX.Tests/bin/Debug/net10.0/ resolves to &lt;root&gt;.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
        /// <summary>
        /// The parent of the test output folder names the build configuration. A run from
        /// bin/Debug/net10.0 therefore reads the store service output under bin/Debug/net10.0 as
        /// well.
        /// </summary>
        public static readonly string StoreOutput = Path.Combine(Root, "projects", "MELDADEX.Central.Communication.Store", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0");

        /// <summary>
        /// A per-host folder under the temp path that holds the saved config, the logs, the vault
        /// files and the extension config folder. Dispose deletes it.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "meldadex-extensions-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The connection string returned by SqlDatabaseSeeder. Execute, Scalar and the hub config
        /// all use it.
        /// </summary>
        public string Database { get; }
        public MELDADEXFlashHubConfig Config { get; }
        public MELDADEXFlashLogger Logger { get; } = new MELDADEXFlashLogger();
        public IRMHFlashContext FlashContext { get; }
        public TestHub StoreHub { get; } = new TestHub();
        public TestCustomService Custom { get; } = new TestCustomService();

        public StoreHost()
        {
            // Only an unset or empty MELDADEX_SQL_DATA is replaced with a temp folder. A value
            // already in the environment is kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            }
            // A fresh database name per host, built from the "store" schema.
            Database = SqlDatabaseSeeder.CreateFromSchema("ExtensionStore" + Guid.NewGuid().ToString("N"), "store");
            // The store's Configuration row carries StoreID 1 for the code that reads it.
            Execute("INSERT INTO [Configuration] ([StoreID]) VALUES (@StoreID)", ("@StoreID", StoreID));

            var configManager = new MELDADEXFlashConfigManager<MELDADEXFlashHubConfig>();
            var config = configManager.CreateSpecificHubConfig();
            // Port 0 would not be a usable hub port, so a free loopback port is picked first.
            config.Port = FreePort();
            // Builds the gateway, processor and custom service entries for store 1, with an empty
            // list of additional IDs.
            configManager.BuildAdditionalServiceConfig(config, StoreID, Array.Empty<int>());
            // Set after BuildAdditionalServiceConfig so the hub points at this host's own
            // database.
            config.MainDatabaseConnectionString = Database;
            // Every service name gets the folder name prefixed, which holds a GUID. Service names
            // stay unique when several hosts run in one process.
            foreach (var service in Services(config))
            {
                service.ServiceName = $"Test {Path.GetFileName(Folder)} {service.ServiceName}";
            }
            // The config is saved and read back, and Config takes the reloaded HubConfig rather
            // than the local object. The rest of the host runs on what the config manager parsed.
            configManager.SaveAs(config, Path.Combine(Folder, "MELDEZOStoreHub.config"));
            configManager.Reload(Path.Combine(Folder, "MELDEZOStoreHub.config"));
            Config = configManager.HubConfig;
            // Unregistering first lets each host put its own manager into the process-wide
            // ServiceProvider.Instance.
            ServiceProvider.Instance.UnregisterService<IRMHFlashConfigManager>();
            ServiceProvider.Instance.RegisterSingleton<IRMHFlashConfigManager>(configManager);

            // The folder value ends with a directory separator.
            Logger.Initialize(new MELDADEXLoggerInitArgument { SourceName = "Store", Folder = Path.Combine(Folder, "Logs") + Path.DirectorySeparatorChar, FileName = "Store" });
            var caches = new MELDADEXFlashMemoryCacheManager();
            caches.Initialize(new MELDADEXFlashMemoryCacheManagerInitArgument { HubConfig = Config });
            // The event cache comes from the cache manager and is handed to the logger before the
            // vaults and the flash context are built with that logger.
            Logger.FlashEventCache = caches.GetEventCache();
            var vaults = new MELDADEXFlashVaultManager();
            // The vault manager gets the vault list from the reloaded config and stores its files
            // under this host's Vault folder.
            vaults.Initialize(new MELDADEXFlashVaultManagerInitArgument { VaultConfigs = Config.Vaults.ToList(), RuntimeConfig = Config.RuntimeConfig, Folder = Path.Combine(Folder, "Vault"), Logger = Logger });
            var flashContext = new StoreFlashContext();
            // The flash context needs the vault and cache managers already initialized. That is
            // why it comes after them.
            flashContext.Initialize(new MELDADEXFlashContextInitArgument { HubConfig = Config, Logger = Logger, VaultManager = vaults, CacheManager = caches });
            FlashContext = flashContext;

            StoreHub.Initialize(new MELDADEXFlashHubInitArgument { Config = Config, Logger = Logger, FlashContext = FlashContext });
            // Without the Ready state, packages are refused, as FlashPackageProcessorTests shows
            // for a service that is not ready.
            StoreHub.UpdateState(MELDADEXFlashServiceState.Ready);
            // Set before Initialize, so ExtensionConfigFolder already points into this host's
            // folder when the service starts.
            Custom.ConfigFolder = Path.Combine(Folder, "Extensions");
            // The custom service's hub proxy is made from its own config, so what it sends carries
            // its ComponentID and service name.
            Custom.Initialize(new MELDADEXFlashCustomServiceInitArgument { Config = Config.CustomService, Logger = Logger, HubProxy = HubProxy(Config.CustomService), HubConfig = Config, FlashContext = FlashContext });
            Custom.UpdateState(MELDADEXFlashServiceState.Ready);
        }

        /// <summary>
        /// Lists the hub config itself first, then input gateways, output gateways, BO processors
        /// and the custom service. The constructor uses this list to rename every service.
        /// </summary>
        public static IEnumerable<MELDADEXFlashServiceConfig> Services(MELDADEXFlashHubConfig config) =>
            new MELDADEXFlashServiceConfig[] { config }.Concat(config.InputGateways).Concat(config.OutputGateways).Concat(config.BoProcessors).Append(config.CustomService);

        /// <summary>
        /// Each call makes a new gateway, initialized and set to Ready, that sends to the hub
        /// through its own proxy.
        /// </summary>
        public TestInputGateway InputGateway()
        {
            var gateway = new TestInputGateway();
            // Single throws unless the config holds exactly one input gateway.
            var config = Config.InputGateways.Single();
            gateway.Initialize(new MELDADEXFlashInputGatewayInitArgument { Config = config, Logger = Logger, HubProxy = HubProxy(config), HubConfig = Config, FlashContext = FlashContext });
            gateway.UpdateState(MELDADEXFlashServiceState.Ready);
            return gateway;
        }

        /// <summary>What the hub hands the custom service: a package from central carrying a business command.</summary>
        public void SendCommand(string commandName, BusinessCommandParameter parameter)
        {
            Deliver(new RMHDTOReceiveNewBOPackage
            {
                FromDestination = Destination.Central,
                ToDestination = Config.Destination,
                PackageId = Guid.NewGuid(),
                PackageName = commandName,
                DataRootType = DataRootType.Command,
                BusinessObjectData = DataStringHelper.Compress(commandName, parameter)
            }.SerializePackage());
        }

        /// <summary>
        /// The custom service receives the package, then its queue is worked until empty, then the
        /// hub's. This order lets what the custom service sent through its proxy be in the hub's
        /// queue before the hub is worked.
        /// </summary>
        public void Deliver(IRMHDataTransferObject package)
        {
            // Received is awaited synchronously, so the package is queued or refused before the
            // queues run.
            Custom.Received(package.SerializeDTOParam()).GetAwaiter().GetResult();
            Custom.ProcessQueue();
            StoreHub.ProcessQueue();
        }

        /// <summary>
        /// Reads the one vault related to Central. Single throws if there is none or more than one.
        /// </summary>
        public List<BusinessObjectHolder> SentToCentral() =>
            FlashContext.GetRelatedVaults(Destination.Central).Single().GetAll<BusinessObjectHolder>().ToList();

        /// <summary>For sends an extension does not await: works the hub's queue until central's vault holds count packages.</summary>
        public List<BusinessObjectHolder> SentToCentral(int count)
        {
            // At most 50 rounds of 100 ms, about five seconds. If fewer than count packages arrive
            // in that time, what is there is returned and the caller's assertion decides.
            for (var wait = 0; wait < 50 && SentToCentral().Count < count; wait++)
            {
                Thread.Sleep(100);
                StoreHub.ProcessQueue();
            }
            return SentToCentral();
        }

        /// <summary>
        /// Opens a new connection for each call. Each tuple's Name must include the @ prefix used
        /// in the SQL.
        /// </summary>
        public void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new SqlConnection(Database);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row, on a connection of its own.
        /// </summary>
        public object Scalar(string sql)
        {
            using var connection = new SqlConnection(Database);
            connection.Open();
            return new SqlCommand(sql, connection).ExecuteScalar();
        }

        public void Dispose()
        {
            // Removes the registration the constructor made, so the next host starts without it.
            ServiceProvider.Instance.UnregisterService<IRMHFlashConfigManager>();
            Logger.Dispose();
            // An IOException on delete is ignored, so files still held open do not fail the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Builds a proxy that sends from the given service to the hub config's service, in the hub
        /// config's current destination.
        /// </summary>
        private IRMHFlashHubProxy HubProxy(MELDADEXFlashServiceConfig from)
        {
            var proxy = new InProcessHubProxy(StoreHub);
            proxy.Initialize(new MELDADEXFlashHubProxyInitArgument { ToServiceConfig = Config, ToServiceName = Config.ServiceName, Logger = Logger, FromServiceID = from.ComponentID, FromServiceName = from.ServiceName, FromDestination = Config.CurrentDestination });
            return proxy;
        }

        /// <summary>
        /// Binding to port 0 on loopback makes the OS choose a free port. The port is read and the
        /// listener is stopped.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public sealed class TestHub : MELDADEXFlashHub
        {
            /// <summary>
            /// Calls OnProcessPackage until it returns false, which drives the queue to empty in
            /// the test thread.
            /// </summary>
            public void ProcessQueue()
            {
                while (OnProcessPackage())
                {
                }
            }
        }

        public sealed class TestCustomService : MELDADEXFlashCustomService
        {
            public string ConfigFolder { get; set; }
            public override string ExtensionFolder => Path.Combine(StoreOutput, "Extensions");
            public override string ExtensionConfigFolder => ConfigFolder;
            /// <summary>
            /// Exposes the protected ServiceContext to tests.
            /// </summary>
            public MELDADEXFlashCustomServiceContext Context => ServiceContext;

            public void ProcessQueue()
            {
                while (OnProcessPackage())
                {
                }
            }
        }

        public sealed class TestInputGateway : MELDADEXFlashInputGateway
        {
            public override string ApiExtensionFolder => Path.Combine(StoreOutput, "ApiExtensions");
        }

        private sealed class StoreFlashContext : MELDADEXFlashContext
        {
        }

        // The hub proxy with the hub itself as its client: the gRPC channel is the only part left out.
        private sealed class InProcessHubProxy : MELDADEXFlashHubProxy
        {
            private readonly IRMHService hub;

            public InProcessHubProxy(IRMHService hub)
            {
                this.hub = hub;
            }

            protected override IRMHService Client => hub;
        }
    }
}
