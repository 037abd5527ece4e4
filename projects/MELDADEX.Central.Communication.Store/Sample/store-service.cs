// Sets up and drives the sample store service on this machine, the way the store assistant does on
// Windows (its wizard installs the services, its dashboard starts and stops them):
//   dotnet run store-service.cs setup      store database from the store seed schema (store 1), HTTPS
//                                          certificate, and the sample hub config, under /tmp/meldadex
//   dotnet run store-service.cs start      installs the hub and its four sub-services if they are not
//                                          installed, then starts the hub, which starts the four
//   dotnet run store-service.cs stop       stops the four sub-services and the hub
//   dotnet run store-service.cs uninstall  stops and deletes the five services
// The services run the Release build of the store service. The service manager is the stand-in in
// stubs/ServiceControl (sc.exe on PATH, records in $MELDADEX_SERVICES_DIR) and the database the
// SQL stand-in (files in $MELDADEX_SQL_DATA).
#:project ../MELDADEX.Central.Communication.Store.csproj
#:property PublishAot=false
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;

const string Folder = "/tmp/meldadex";
const string ConfigFile = Folder + "/Store1/MELDEZOStoreHub.config";
const string PfxFile = Folder + "/store.pfx";
string sampleFolder = (string)AppContext.GetData("EntryPointFileDirectoryPath");

switch (args.Length == 1 ? args[0] : string.Empty)
{
    case "setup":
        var connectionString = SqlDatabaseSeeder.CreateFromSchema("MELDADEXStore1", "store");
        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
            var command = new SqlCommand("INSERT INTO [Configuration] ([StoreID], [CompanyName]) VALUES (@storeID, @companyName)", connection);
            command.Parameters.AddWithValue("@storeID", 1);
            command.Parameters.AddWithValue("@companyName", "Sample store");
            command.ExecuteNonQuery();
        }

        using (var key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            File.WriteAllBytes(PfxFile, certificate.Export(X509ContentType.Pfx, "password"));
            File.WriteAllText(PfxFile + ".crt", certificate.ExportCertificatePem() + "\n");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
        File.Copy(Path.Combine(sampleFolder, "MELDEZOStoreHub.config"), ConfigFile, true);
        Console.WriteLine($"Store database {SqlDatabaseSeeder.DatabaseFile("MELDADEXStore1")}, certificate {PfxFile} (trust {PfxFile}.crt), config {ConfigFile}.");
        return 0;

    case "start":
    case "stop":
    case "uninstall":
        Constants.SetAppNameFromConfigPath(ConfigFile);
        MELDEZOLogger.Instance.Initialize(new MELDADEXLoggerInitArgument { SourceName = "MELDEZO Store Sample", Folder = Constants.LogFolder, FileName = "MELDEZOStoreSample" });
        var controller = MELDEZOStoreController.Instance;
        controller.Initialize(new MELDADEXFlashControllerInitArgument
        {
            ConfigFile = ConfigFile,
            ServiceType = MELDADEXFlashServiceType.Hub,
            Logger = MELDEZOLogger.Instance,
            LogFolder = Constants.LogFolder,
            VaultFolder = Constants.VaultFolder,
            SslCertFolder = Constants.SslCertFolder
        });
        controller.BinPath = Path.GetFullPath(Path.Combine(sampleFolder, "..", "bin", "Release", "net10.0", "MELDADEX.Central.Communication.Store.exe"));

        if (args[0] == "start")
        {
            if (!await controller.Verify())
            {
                await controller.Install();
            }

            ServiceHelper.StartService(controller.ServiceName);
            Console.WriteLine($"{controller.ServiceName} started; its log is in {Constants.LogFolder}.");
        }
        else if (args[0] == "stop")
        {
            await controller.Stop();
            Console.WriteLine($"{controller.ServiceName} and its sub-services stopped.");
        }
        else
        {
            await controller.Uninstall();
            Console.WriteLine($"{controller.ServiceName} and its sub-services uninstalled.");
        }
        return 0;

    default:
        Console.WriteLine("Usage: dotnet run store-service.cs setup|start|stop|uninstall");
        return 2;
}
