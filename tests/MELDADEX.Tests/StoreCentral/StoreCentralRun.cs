using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Stub;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Tests.Store;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using ProtoBuf.Grpc.Server;
using Xunit;

namespace MELDADEX.Tests.StoreCentral
{
    // Run after the other collections, one test at a time: the store service's managers are process-wide singletons, and
    // the FlashBridge tests set the bridge library's vault folder globally.
    [CollectionDefinition("StoreCentral", DisableParallelization = true)]
    public class StoreCentralCollection : ICollectionFixture<StoreCentralRun>
    {
    }

    // Store 1 and central over loopback HTTPS (the test certificate in TestCert/, trusted through the runsettings): the
    // central stand-in's gRPC service over its own database, and the five store services built as the store program
    // builds each one (MELDEZOStoreController: the service, its proxies and its Kestrel host with gRPC), all in this
    // process. Central has queued one business object for the store before the store starts.
    // Past the handshake: with the licence stand-in refusing, the store tells central it is inactive and central answers
    // 403 (the README's run ends there). Here the store begins as after a good handshake: the input gateway counts its
    // central handshake done, central knows the store's hub URL, and the output gateway's central wire is handshaken
    // with the framework's plain handshake DTO, which carries no licence state.
    public sealed class StoreCentralRun : IAsyncLifetime
    {
        public const int StoreID = 1;
        public const string StoreKey = "store-key";
        public static readonly string Certificate = Path.Combine(StoreRun.Root, "tests", "MELDADEX.Tests", "TestCert", "test.pfx");

        private readonly List<StoreProcess> services = new List<StoreProcess>();
        private WebApplication central;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "meldadex-storecentral-" + Guid.NewGuid().ToString("N"));
        public MELDEZOStoreHubConfig Config { get; private set; }
        public CentralDatabase Central { get; private set; }
        public StoreLink Link { get; private set; }
        public Guid QueuedBeforeStart { get; } = Guid.NewGuid();
        public MELDEZOLogger Logger { get; } = new MELDEZOLogger();

        public T Service<T>() => services.Select(o => o.CurrentService).OfType<T>().Single();

        public async Task InitializeAsync()
        {
            StoreRun.UseStandIns();
            var name = "StoreCentral" + Guid.NewGuid().ToString("N");
            var database = StoreRun.CreateStoreDatabase(name, StoreID);
            Sql(database, "INSERT INTO [Store] ([ID], [StoreKey]) VALUES (@id, @key)", ("@id", StoreID), ("@key", StoreKey));

            Central = new CentralDatabase(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Central:Catalog"] = name + "Central",
                ["Central:SchemaFile"] = Path.Combine(AppContext.BaseDirectory, "Schemas", "central.sql"),
            }).Build());
            Central.EnsureCreated();
            Central.AddStore(StoreID, StoreKey, true);
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, l => { l.Protocols = HttpProtocols.Http1AndHttp2; l.UseHttps(Certificate, "password"); }));
            builder.Services.AddSingleton(Central).AddSingleton<StoreLink>().AddCodeFirstGrpc();
            central = builder.Build();
            central.MapGrpcService<CentralRpcService>();
            await central.StartAsync();
            Link = central.Services.GetRequiredService<StoreLink>();

            var configManager = new MELDEZOStoreConfigManager();
            Config = configManager.CreateSpecificHubConfig();
            Config.Url = "https://127.0.0.1";
            configManager.BuildAdditionalServiceConfig(Config, StoreID, new[] { StoreID });
            foreach (var service in new MELDADEXFlashServiceConfig[] { Config }.Concat(Config.InputGateways).Concat(Config.OutputGateways).Concat(Config.BoProcessors).Append(Config.CustomService))
            {
                service.ServiceName = $"{name} {service.ServiceType}";
                service.Url = Config.Url;
                service.Port = FreePort();
            }
            Config.OutputGateways.Single().Destinations.Single().DestinationUrl = central.Urls.Single();
            Config.MainDatabaseConnectionString = database;
            Config.PfxPath = Certificate;
            Config.PrivateKey = "password";
            Config.StoreKey = StoreKey;
            Config.RuntimeConfig.RetryFirstTimeHandshakeInterval = 1;
            Config.RuntimeConfig.RetryFirstTimeHandshakeCount = 1000;
            Config.RuntimeConfig.UpdateStatusInterval = 1;
            Config.RuntimeConfig.FailJobRetryInterval = 100;
            var configFile = Path.Combine(Folder, name, "MELDEZOStoreHub.config");
            configManager.SaveAs(Config, configFile);

            Queue(NewItem(QueuedBeforeStart, "Queued before start"), QueuedBeforeStart);
            Central.SaveHubUrl(StoreID, Config.InputGateways.Single().FullUrl);

            foreach (var (type, id) in new[] { (MELDADEXFlashServiceType.Hub, Config.ComponentID), (MELDADEXFlashServiceType.InputGateway, Config.InputGateways.Single().ComponentID),
                (MELDADEXFlashServiceType.OutputGateway, Config.OutputGateways.Single().ComponentID), (MELDADEXFlashServiceType.BoProcessor, Config.BoProcessors.Single().ComponentID),
                (MELDADEXFlashServiceType.CustomService, Config.CustomService.ComponentID) })
            {
                var service = new StoreProcess();
                service.Initialize(new MELDADEXFlashControllerInitArgument { ConfigFile = configFile, ServiceId = id, ServiceType = type, Logger = Logger,
                    LogFolder = Path.Combine(Folder, "Logs") + Path.DirectorySeparatorChar, VaultFolder = Path.Combine(Folder, "Vault") + Path.DirectorySeparatorChar, SslCertFolder = Folder });
                service.Build();
                services.Add(service);
            }

            // Past the handshake, as said above.
            typeof(MELDEZOStoreInputGateway).GetField("centralHandshaked", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Service<MELDEZOStoreInputGateway>(), true);
            var gateway = Service<MELDEZOStoreOutputGateway>();
            var wire = gateway.GetOutputWire(Destination.Central).ToService;
            Assert.True(wire.Handshake(new MELDADEXHandshakeDataTransferObject { FromServiceID = gateway.ServiceID, FromServiceName = gateway.ServiceName, FromDestination = StoreID,
                Destination = (int)Destination.Central, PackageId = Guid.NewGuid() }).IsOk());

            foreach (var service in services) await service.Host.StartAsync();
            // Every sub-service has handshaken with the hub, which it does just before it turns ready.
            Assert.True(StoreRun.WaitFor(() => services.All(o => o.CurrentService.HubProxy?.IsHandshaked ?? true) && Log().Contains("Ready: Ready for use."), 30), Log());
        }

        /// <summary>Queues a business object at central for the store, as central's own queue does.</summary>
        public void Queue(BusinessObject businessObject, Guid packageId)
        {
            Link.Queue(StoreID, PackageTypes.ReceiveNewBO, packageId, StoreID, new JObject
            {
                ["FromModule"] = "Central",
                ["PackageName"] = businessObject.Name,
                ["BusinessObjectData"] = DataStringHelper.Compress(businessObject),
                ["DataRootType"] = 0,
                ["RemainingPackage"] = 0,
                ["IsForwardedJob"] = false,
            });
        }

        public static BusinessObject NewItem(Guid syncGuid, string description, string table = "Item") => new BusinessObject
        {
            Name = "Item " + description,
            Destination = new Destination(StoreID).ToString(),
            Jobs = new JobCollection
            {
                new Job
                {
                    Name = "Item", Table = table, Operation = JobOperation.InsertOrUpdate,
                    Fields = new FieldCollection
                    {
                        new Field { Name = "SyncGuid", Value = syncGuid.ToString(), IsSyncKey = true, Type = System.Data.SqlDbType.UniqueIdentifier },
                        new Field { Name = "Description", Value = description, Type = System.Data.SqlDbType.NVarChar },
                    }
                }
            }
        };

        /// <summary>The first column of a query on central's database.</summary>
        public List<string> CentralQuery(string sql, params (string, object)[] parameters)
        {
            using var connection = Central.Open();
            return CentralDatabase.Column(connection, sql, o => Convert.ToString(o), parameters);
        }

        public object StoreScalar(string sql, params (string, object)[] parameters)
        {
            using var connection = new SqlConnection(Config.MainDatabaseConnectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        /// <summary>What the store services have logged so far.</summary>
        public string Log() => string.Concat(Directory.GetFiles(Path.Combine(Folder, "Logs"), "*.log", SearchOption.AllDirectories).Select(file =>
        {
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd();
        }));

        public async Task DisposeAsync()
        {
            foreach (var service in services)
            {
                await service.Host.StopAsync();
                service.Host.Dispose();
            }
            await central.StopAsync();
            await central.DisposeAsync();
            Logger.Dispose();
            File.Delete(Path.Combine(Path.GetTempPath(), $"MELDADEXMemoryCache-{Config.ComponentID}-Events"));
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static void Sql(string connectionString, string sql, params (string, object)[] parameters)
        {
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            command.ExecuteNonQuery();
        }

        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // One store service as Program.Main runs it through MELDEZOStoreController, without the service manager's part
        // (verifying the install, starting the sub-services): the controller initialised for the service, and the host it
        // builds for it. Each has its own proxy manager, as each service process has.
        private sealed class StoreProcess : MELDEZOStoreController
        {
            public override MELDADEXFlashServiceProxyManager ProxyManager { get; } = new MELDEZOStoreServiceProxyManager();
            public IHost Host { get; private set; }
            public void Build() => Host = CreateHostBuilder(GetServiceConfig(ServiceType, ServiceId)).Build();
        }
    }
}
