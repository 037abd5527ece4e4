using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Tests.Store
{
    // The store service as it runs: a hub config with its own ports, certificate and store database (store 1), the hub
    // and its four sub-services installed in the service-manager stand-in as the controller installs them, and the hub
    // started there, which starts the four. The services trust the test's self-signed certificate through SSL_CERT_FILE,
    // set by the script they start from (it runs the apphost, named without the .exe the controller adds) so that it
    // reaches no other process. Short runtime intervals: the first handshake is tried every second, statuses go out
    // every second, and a sub-service not seen for 5 s is restarted.
    public sealed class StoreRun : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
        public static readonly string StoreExe = Path.Combine(Root, "projects", "MELDADEX.Central.Communication.Store", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "MELDADEX.Central.Communication.Store");

        public string Name { get; } = "StoreTest" + Guid.NewGuid().ToString("N");
        public string Folder { get; }
        public string ConfigFile { get; }
        public MELDEZOStoreHubConfig Config { get; }

        /// <summary>Constants.LogFolder of the services: the config's folder name is their app name.</summary>
        public string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", Name);

        public StoreRun()
        {
            UseStandIns();
            Folder = Path.Combine(Path.GetTempPath(), "meldadex-store-" + Guid.NewGuid().ToString("N"));
            ConfigFile = Path.Combine(Folder, Name, "MELDEZOStoreHub.config");
            var certificate = CreateCertificate(Path.Combine(Folder, "store.pfx"));

            var configManager = new MELDEZOStoreConfigManager();
            Config = configManager.CreateSpecificHubConfig();
            Config.Url = "https://127.0.0.1";
            configManager.BuildAdditionalServiceConfig(Config, 1, new[] { 1 });
            foreach (var service in Services())
            {
                service.ServiceName = $"{Name} {service.ServiceType}";
                service.Url = Config.Url;
                service.Port = FreePort();
            }
            Config.OutputGateways.Single().Destinations.Single().DestinationUrl = $"https://127.0.0.1:{FreePort()}";
            Config.MainDatabaseConnectionString = CreateStoreDatabase(Name, 1);
            Config.PfxPath = certificate;
            Config.PrivateKey = "password";
            Config.StoreKey = "store-key";
            Config.RuntimeConfig.RetryFirstTimeHandshakeInterval = 1;
            Config.RuntimeConfig.RetryFirstTimeHandshakeCount = 1000;
            Config.RuntimeConfig.UpdateStatusInterval = 1;
            Config.RuntimeConfig.ServiceMonitorInterval = 1;
            Config.RuntimeConfig.ServiceSeenTimeout = 5;
            configManager.SaveAs(Config, ConfigFile);

            var script = Path.Combine(Folder, "store.sh");
            File.WriteAllText(script, $"#!/bin/sh\nSSL_CERT_FILE='{certificate}.crt' exec '{StoreExe}' \"$@\"\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            foreach (var service in Services())
            {
                ServiceHelper.InstallService(service.ServiceName, script,
                    service.ServiceType == MELDADEXFlashServiceType.Hub, $"{(int)service.ServiceType} {service.ComponentID} -c \"{ConfigFile}\"");
            }
            ServiceHelper.StartService(Config.ServiceName);
        }

        public MELDADEXFlashServiceConfig[] Services() =>
            new MELDADEXFlashServiceConfig[] { Config }.Concat(Config.InputGateways).Concat(Config.OutputGateways).Concat(Config.BoProcessors).Append(Config.CustomService).ToArray();

        /// <summary>What a service has logged so far; its log file is named after its service type.</summary>
        public string Log(MELDADEXFlashServiceType serviceType)
        {
            if (!Directory.Exists(LogFolder)) return string.Empty;
            return string.Concat(Directory.GetFiles(LogFolder, $"{serviceType}*.log", SearchOption.AllDirectories).Select(file =>
            {
                using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                return reader.ReadToEnd();
            }));
        }

        /// <summary>The process the service-manager stand-in started for the service, from its record.</summary>
        public int Pid(string serviceName)
        {
            var record = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MELDADEX_SERVICES_DIR"), serviceName + ".json"));
            return JsonDocument.Parse(record).RootElement.GetProperty("Pid").GetInt32();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 90)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(500);
            }
            return true;
        }

        /// <summary>Stops and deletes the hub first, so that its service monitor restarts none of the others.</summary>
        public void Dispose()
        {
            foreach (var service in Services())
            {
                ServiceHelper.DeleteService(service.ServiceName, 30);
                File.Delete(Path.Combine(Environment.GetEnvironmentVariable("MELDADEX_SERVICES_DIR"), service.ServiceName + ".log"));
            }
            File.Delete(Path.Combine(Path.GetTempPath(), $"MELDADEXMemoryCache-{Config.ComponentID}-Events"));
            try { Directory.Delete(LogFolder, true); } catch (IOException) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>The stand-ins' environment, as the other tests set it: sc.exe on PATH, the service records' and the
        /// databases' folders.</summary>
        public static void UseStandIns()
        {
            var sc = Path.Combine(Root, "stubs", "ServiceControl", "path");
            if (!Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator).Contains(sc))
            {
                Environment.SetEnvironmentVariable("PATH", sc + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SERVICES_DIR")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SERVICES_DIR", Path.Combine(Path.GetTempPath(), "meldadex-services"));
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            }
        }

        /// <summary>A store database from the store seed schema, whose configuration row names the store.</summary>
        public static string CreateStoreDatabase(string name, int storeID)
        {
            UseStandIns();
            var connectionString = SqlDatabaseSeeder.CreateFromSchema(name, "store");
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = new SqlCommand("INSERT INTO [Configuration] ([StoreID]) VALUES (@StoreID)", connection);
            command.Parameters.AddWithValue("@StoreID", storeID);
            command.ExecuteNonQuery();
            return connectionString;
        }

        /// <summary>A self-signed certificate for 127.0.0.1: the .pfx (password "password") and its PEM beside it (.crt).</summary>
        private static string CreateCertificate(string pfx)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            Directory.CreateDirectory(Path.GetDirectoryName(pfx));
            File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx, "password"));
            File.WriteAllText(pfx + ".crt", certificate.ExportCertificatePem() + "\n");
            return pfx;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
