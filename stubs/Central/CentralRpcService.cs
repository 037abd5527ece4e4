/*
 * Stands in for the central server's side of the service contract (the central server is not in
 * this code base): IRMHRPCService served code-first over gRPC, the store handshake rules shared
 * with POST /Handshake, and the link that pushes packages to a store's input gateway (feedback on
 * the business objects a store sent, and business objects queued for the store).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Client;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Central.Stub
{
    /// <summary>The store's handshake DTO: the framework's plus the store's own IsStoreActive flag.</summary>
    [DataContract]
    public class StoreHandshakeDto : MELDADEXHandshakeDataTransferObject
    {
        [DataMember]
        public bool? IsStoreActive { get; set; }
    }

    /// <summary>Package type numbers of the flash packages central reads and writes.</summary>
    public static class PackageTypes
    {
        public const int NotifyNewBO = 11, RequestNewBO = 12, ReceiveNewBO = 13, FeedbackBoStatus = 14, FeedbackBoGroupStatus = 15;
    }

    public class CentralRpcService : IRMHRPCService
    {
        private readonly CentralDatabase db;
        private readonly StoreLink link;
        private readonly ILogger<CentralRpcService> logger;

        public CentralRpcService(CentralDatabase db, StoreLink link, ILogger<CentralRpcService> logger)
        {
            this.db = db;
            this.link = link;
            this.logger = logger;
        }

        /// <summary>
        /// The handshake rules: the store must be in the Store table, not marked inactive, and not
        /// report itself inactive (403 otherwise); when checkKey is set, a store with a key must be
        /// sent that key. A good handshake answers OK with the URL the store sent in StatusMessage.
        /// </summary>
        public static MELDADEXServiceResult CheckHandshake(CentralDatabase db, string content, int? storeIdHeader, string keyHeader, bool checkKey)
        {
            var dto = content.DeserializeDTOParam<StoreHandshakeDto>();
            if (dto == null) return (MELDADEXServiceResult)ServiceResults.ServerError("Handshake package is missing.", HttpStatusCode.BadRequest);
            int storeId = storeIdHeader ?? dto.FromDestination;
            var store = db.GetStore(storeId);
            string refusal =
                !store.Found ? $"Store {storeId} is not registered on the central server." :
                checkKey && !string.IsNullOrEmpty(store.Key) && store.Key != (keyHeader ?? string.Empty).Replace("Bearer ", string.Empty) ? $"Store key of store {storeId} is not valid." :
                store.Inactive ? $"Store {storeId} is inactive on the central server." :
                dto.IsStoreActive == false ? $"Store {storeId} is not active." : null;
            if (refusal != null) return (MELDADEXServiceResult)ServiceResults.ServerError(dto, refusal, HttpStatusCode.Forbidden);

            var result = (MELDADEXServiceResult)ServiceResults.Ok(dto);
            result.StatusMessage = dto.FromServiceUrl;
            return result;
        }

        public Task<string> RPCHandshake(string package, CallContext context = default) => Handshake(package);

        public Task<string> Handshake(string package)
        {
            var result = CheckHandshake(db, package, null, null, false);
            if (result.IsOk()) db.SaveHubUrl(result.FromDestination, null);
            logger.LogInformation("RPC handshake from store {Store}: {Status} {Message}", result.FromDestination, result.StatusResult, result.StatusMessage);
            return Task.FromResult(result.SerializeDTOParam());
        }

        public Task<string> Received(string package) => Task.FromResult(OnReceived(package).SerializeDTOParam());

        public Task<List<string>> ReceivedMultiple(List<string> packages)
            => Task.FromResult(packages.Select(p => OnReceived(p).SerializeDTOParam()).ToList());

        public Task<string> ReceivedFeedback(string package) => Received(package);

        /// <summary>
        /// Keeps every package from a registered store and answers OK. A business object gets its
        /// feedback queued back to the store (and its group's feedback once the group is complete);
        /// a request for new objects, and each business object, make central push what it has queued
        /// for the store; a notice of new objects is answered with a request for them; the store's
        /// feedback on objects central sent updates their status.
        /// </summary>
        private IRMHServiceResult OnReceived(string content)
        {
            var dto = content.DeserializeDTOParam<MELDADEXDataTransferObject>();
            if (dto == null) return ServiceResults.InternalServerError("Package is missing.");
            int storeId = dto.FromDestination;
            if (!db.GetStore(storeId).Found)
                return ServiceResults.InternalServerError(dto, $"Package from destination {storeId} is not allowed.");

            try
            {
                int type = dto.PackageType;
                var body = string.IsNullOrWhiteSpace(dto.Package) ? new JObject() : JObject.Parse(dto.Package);
                var group = body["Group"] as JObject;
                Guid? groupId = (Guid?)group?["Id"] is Guid g && g != Guid.Empty ? g : null;
                db.KeepReceived(storeId, type, dto.PackageId, dto.FromServiceID, (string)body["PackageName"], (string)body["FromModule"], groupId, dto.Package);
                logger.LogInformation("Received package {Type} {Id} from store {Store}", type, dto.PackageId, storeId);

                switch (type)
                {
                    case PackageTypes.ReceiveNewBO:
                        QueueFeedback(storeId, dto, body, group, groupId);
                        link.Flush(storeId);
                        break;
                    case PackageTypes.RequestNewBO:
                        link.Flush(storeId);
                        break;
                    case PackageTypes.NotifyNewBO:
                        // As a hub answers a notice: it asks the store for the objects announced.
                        link.Queue(storeId, PackageTypes.RequestNewBO, Guid.NewGuid(), storeId, new JObject());
                        link.Flush(storeId);
                        break;
                    case PackageTypes.FeedbackBoStatus:
                        db.MarkFeedback(storeId, dto.PackageId, (bool?)body["IsFailed"] ?? false, (string)body["Exception"]);
                        break;
                }
                return ServiceResults.Ok(dto);
            }
            catch (Exception e)
            {
                return ServiceResults.InternalServerError(dto, e.Message);
            }
        }

        private void QueueFeedback(int storeId, IRMHDataTransferObject dto, JObject body, JObject group, Guid? groupId)
        {
            var feedback = new JObject
            {
                ["ToService"] = dto.FromServiceID,
                ["ModuleName"] = body["FromModule"],
                ["PackageName"] = body["PackageName"],
                ["IsFailed"] = false,
            };
            link.Queue(storeId, PackageTypes.FeedbackBoStatus, dto.PackageId, storeId, feedback);

            if (groupId == null) return;
            int total = (int?)group["TotalGroupPackages"] ?? 0;
            int received = db.CountReceivedInGroup(groupId.Value);
            if (received < total) return;

            // The feedback path is "<destination>/<service id>/<module>", as the store builds it.
            var path = ((string)group["FeedbackPath"] ?? string.Empty).Split('/');
            int toStore = path.Length == 3 && int.TryParse(path[0], out var s) ? s : storeId;
            var groupFeedback = new JObject
            {
                ["ToService"] = path.Length == 3 && Guid.TryParse(path[1], out var service) ? service : Guid.Empty,
                ["ModuleName"] = path.Length == 3 ? path[2] : body["FromModule"],
                ["PackageName"] = body["PackageName"],
                ["GroupName"] = group["Name"],
                ["HasFailed"] = false,
                ["TotalFailed"] = 0,
                ["Total"] = total,
                ["TotalProcessed"] = received,
                ["Data"] = group["Data"],
            };
            link.Queue(storeId, PackageTypes.FeedbackBoGroupStatus, groupId.Value, toStore, groupFeedback);
        }
    }

    /// <summary>
    /// Pushes the packages queued for a store to its input gateway (the hub URL the store gave at
    /// /Handshake) over gRPC, as the project's own proxies do: an RPC handshake as destination 0,
    /// then ReceivedMultiple in batches. One push per store runs at a time.
    /// </summary>
    public class StoreLink
    {
        public static readonly Guid CentralServiceId = new Guid("6c1f2a53-7d0e-4b8a-9a41-0c3e5d2b7f10");
        private const int BatchSize = 50;

        private readonly CentralDatabase db;
        private readonly ILogger<StoreLink> logger;
        private readonly ConcurrentDictionary<int, SemaphoreSlim> pushing = new();

        public StoreLink(CentralDatabase db, ILogger<StoreLink> logger)
        {
            this.db = db;
            this.logger = logger;
        }

        /// <summary>Queues a flash package for a store; the header fields come from central, the body from the caller.</summary>
        public bool Queue(int storeId, int packageType, Guid packageId, int toDestination, JObject body)
        {
            body["PackageType"] = packageType.ToString();
            body["PackageId"] = packageId;
            body["FromService"] = CentralServiceId;
            body["FromDestination"] = "0";
            body["ToDestination"] = toDestination.ToString();
            var dto = new MELDADEXDataTransferObject
            {
                PackageId = packageId,
                PackageType = packageType,
                FromServiceID = CentralServiceId,
                FromDestination = 0,
                Destination = toDestination,
                Package = body.ToString(Formatting.None),
            };
            return db.QueueOutgoing(storeId, packageType, packageId, dto.SerializeDTOParam());
        }

        public void Flush(int storeId) => _ = Task.Run(() => FlushAsync(storeId));

        public async Task<int> FlushAsync(int storeId)
        {
            var gate = pushing.GetOrAdd(storeId, _ => new SemaphoreSlim(1, 1));
            if (!await gate.WaitAsync(0)) return 0;
            int sent = 0;
            try
            {
                var hubUrl = db.GetHubUrl(storeId);
                if (string.IsNullOrWhiteSpace(hubUrl) || db.CountPending(storeId) == 0) return 0;

                using var channel = GrpcChannel.ForAddress(HttpContextHelper.QualifyUri(hubUrl), new GrpcChannelOptions { HttpHandler = new HttpClientHandler() });
                var client = channel.CreateGrpcService<IRMHRPCService>();
                var handshake = new MELDADEXHandshakeDataTransferObject
                {
                    PackageId = Guid.NewGuid(),
                    FromServiceID = CentralServiceId,
                    FromServiceName = "Central",
                    FromServiceUrl = string.Empty,
                    FromDestination = 0,
                    Destination = storeId,
                };
                var result = (await client.RPCHandshake(handshake.SerializeDTOParam())).DeserializeDTOParam<MELDADEXServiceResult>();
                if (!result.IsOk())
                {
                    logger.LogWarning("Store {Store} refused central's handshake: {Status} {Message}", storeId, result?.StatusResult, result?.StatusMessage);
                    return 0;
                }

                List<(long Seq, int PackageType, string Dto)> batch;
                while ((batch = db.PendingOutgoing(storeId, BatchSize)).Count > 0)
                {
                    int remaining = db.CountPending(storeId) - batch.Count;
                    var packages = batch.Select(p => p.PackageType == PackageTypes.ReceiveNewBO ? WithRemaining(p.Dto, remaining) : p.Dto).ToList();
                    var answers = await client.ReceivedMultiple(packages);
                    int ok = 0;
                    for (int i = 0; i < batch.Count; i++)
                    {
                        var answer = i < answers.Count ? answers[i].DeserializeDTOParam<MELDADEXServiceResult>() : null;
                        db.MarkSent(batch[i].Seq, answer.IsOk(), answer.IsOk() ? null : answer?.StatusMessage ?? "No answer.");
                        if (answer.IsOk()) ok++;
                    }
                    sent += ok;
                    if (ok == 0) break;
                }
                logger.LogInformation("Pushed {Count} packages to store {Store} at {Url}", sent, storeId, hubUrl);
            }
            catch (Exception e)
            {
                logger.LogWarning("Push to store {Store} failed: {Error}", storeId, e.Message);
            }
            finally
            {
                gate.Release();
            }
            return sent;
        }

        private static string WithRemaining(string dtoJson, int remaining)
        {
            var dto = dtoJson.DeserializeDTOParam<MELDADEXDataTransferObject>();
            var body = JObject.Parse(dto.Package);
            body["RemainingPackage"] = remaining;
            dto.Package = body.ToString(Formatting.None);
            return dto.SerializeDTOParam();
        }
    }
}
