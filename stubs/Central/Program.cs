/*
 * Stands in for the central server (head office) that commands the stores; it is not in this code
 * base. It answers what the store service and the tools call, from its own SQLite central database:
 *   POST /Handshake                                  store input gateway's first-time handshake
 *   gRPC IRMHRPCService (code-first)                 Received, ReceivedMultiple, ReceivedFeedback, Handshake, RPCHandshake
 *   POST /api/Extension/ConsistencyChecker/<action>  CompareMissingNumber, CompareMissingGuid, CompareMissingTransEntity, PostJob
 *   POST /api/Extension/InitialSync/<action>         SyncTable, SendFeedBack (any other /api/<action>: 404)
 *   GET  /api/ping                                   "1"
 *   POST /central/queue/<storeId>                    queue a business object (JSON) for central to push to the store
 * Start:  dotnet Central.dll --urls https://127.0.0.1:5443 --Kestrel:Certificates:Default:Path <pfx>
 *           --Kestrel:Certificates:Default:Password <pw> [--Central:DataFolder DIR] [--Central:Catalog NAME]
 *         The store reaches central's gRPC over https only (HttpContextHelper.QualifyUri), so central
 *         needs an https endpoint whose certificate the store trusts. The database is DIR/NAME.db
 *         (DIR: $MELDADEX_SQL_DATA, else ./sqldata as for the SQL stand-in; NAME: MELDADEXCentral),
 *         made from Schemas/central.sql (--Central:SchemaFile) when missing.
 * Seed a store and exit:  dotnet Central.dll --add-store <id> <key> [inactive]
 * Make a self-signed certificate for localhost/127.0.0.1 and exit:  dotnet Central.dll --make-cert <pfx>
 *         (password "password", the PEM beside it as <pfx>.crt: trust it with SSL_CERT_FILE/SSL_CERT_DIR)
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf.Grpc.Server;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Stub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int certAt = Array.IndexOf(args, "--make-cert");
            if (certAt >= 0 && args.Length > certAt + 1)
            {
                MakeCertificate(args[certAt + 1]);
                return 0;
            }

            int addAt = Array.IndexOf(args, "--add-store");
            var hostArgs = addAt < 0 ? args : args.Where((a, i) => i < addAt || i > addAt + 3 || (i == addAt + 3 && a != "inactive")).ToArray();
            var builder = WebApplication.CreateBuilder(hostArgs);
            var db = new CentralDatabase(builder.Configuration);
            db.EnsureCreated();

            if (addAt >= 0)
            {
                if (args.Length < addAt + 3 || !int.TryParse(args[addAt + 1], out int storeId))
                {
                    Console.Error.WriteLine("Usage: --add-store <id> <key> [inactive]");
                    return 2;
                }
                bool active = !(args.Length > addAt + 3 && args[addAt + 3] == "inactive");
                db.AddStore(storeId, args[addAt + 2], active);
                Console.WriteLine($"Store {storeId} saved in {db.FilePath} ({(active ? "active" : "inactive")}).");
                return 0;
            }

            builder.Services.AddSingleton(db);
            builder.Services.AddSingleton<StoreLink>();
            builder.Services.AddCodeFirstGrpc(options => options.MaxReceiveMessageSize = null);

            var app = builder.Build();
            var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Central");
            var link = app.Services.GetRequiredService<StoreLink>();

            app.MapGrpcService<CentralRpcService>();

            app.MapPost("/Handshake", async context =>
            {
                var body = await ApiCodec.ReadBody(context);
                int? storeId = int.TryParse(context.Request.Headers["AuthStoreID"], out int id) ? id : null;
                MELDADEX.Framework.Structural.Models.MELDADEXServiceResult result;
                try
                {
                    result = CentralRpcService.CheckHandshake(db, body, storeId, context.Request.Headers["AuthStoreKey"], true);
                }
                catch (JsonException e)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    await context.Response.WriteAsync(e.Message);
                    return;
                }
                int store = storeId ?? result.FromDestination;
                logger.LogInformation("Handshake from store {Store}: {Status} {Message}", store, result.StatusResult, result.StatusMessage);
                if (result.IsOk()) db.SaveHubUrl(store, result.StatusMessage);
                context.Response.StatusCode = (int)result.StatusResult;
                await context.Response.WriteAsync(result.SerializeDTOParam());
                if (result.IsOk()) link.Flush(store);
            });

            app.MapGet("/api/ping", () => "1");

            app.MapPost("/central/queue/{storeId:int}", async (HttpContext context, int storeId) =>
            {
                var businessObject = await ApiCodec.ReadBody(context);
                JObject parsed;
                try { parsed = JObject.Parse(businessObject); }
                catch (JsonException e) { return Results.BadRequest("The business object is not JSON: " + e.Message); }
                if (!db.GetStore(storeId).Found) return Results.NotFound($"Store {storeId} is not registered.");
                var packageId = Guid.NewGuid();
                link.Queue(storeId, PackageTypes.ReceiveNewBO, packageId, storeId, new JObject
                {
                    ["FromModule"] = (string)context.Request.Query["module"] ?? "Central",
                    ["PackageName"] = (string)context.Request.Query["name"] ?? (string)parsed["Name"] ?? "Central",
                    ["BusinessObjectData"] = ApiCodec.Compress(businessObject),
                    ["DataRootType"] = 0,
                    ["RemainingPackage"] = 0,
                    ["IsForwardedJob"] = false,
                });
                link.Flush(storeId);
                return Results.Json(new { PackageId = packageId, Status = "Pending" });
            });

            app.MapPost("/api/{**action}", context => CentralApi.Handle(context, db));

            logger.LogInformation("Central database: {File}", db.FilePath);
            app.Run();
            return 0;
        }

        private static void MakeCertificate(string pfxPath)
        {
            using var key = RSA.Create(2048);
            // Its own subject: OpenSSL finds a trusted certificate by subject, and the store's (CN=localhost) shares the bundle.
            var request = new CertificateRequest("CN=MELDADEX Central stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pfxPath)));
            File.WriteAllBytes(pfxPath, certificate.Export(X509ContentType.Pfx, "password"));
            File.WriteAllText(pfxPath + ".crt", certificate.ExportCertificatePem() + "\n");
            Console.WriteLine($"Certificate written to {pfxPath} (password \"password\") and {pfxPath}.crt.");
        }
    }
}
