/*
 * Integration tests run a store hub against a central side through one shared StoreCentralRun.
 * Business objects are queued at central and pushed by flushing the link. The tests then check
 * central's package tables, the store's database, the processor's vault, group counters and the
 * input gateway's HTTP answers. Status reads central's outgoing row for a package, and
 * PushUntilSettled keeps flushing until that row reaches the wanted state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Generators;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Tests.Store;
using Xunit;

namespace MELDADEX.Tests.StoreCentral
{
    [Collection("StoreCentral")]
    public class StoreCentralTests
    {
        /// <summary>
        /// Shared by every test in the collection, so rows in both databases pile up across tests;
        /// each test filters by a fresh Guid or group id to see only its own rows.
        /// </summary>
        private readonly StoreCentralRun run;

        public StoreCentralTests(StoreCentralRun run)
        {
            this.run = run;
        }

        /// <summary>Central's record of a business object it sent the store: Pending, Sent, then Processed or Failed by the store's feedback.</summary>
        private string Status(Guid packageId) =>
            run.CentralQuery("SELECT Status FROM CentralOutgoingPackage WHERE PackageId = @id AND PackageType = 13", ("@id", packageId.ToString())).SingleOrDefault();

        /// <summary>Central pushes what it holds for the store until the store's feedback settles the package.</summary>
        private bool PushUntilSettled(Guid packageId, string status) => StoreRun.WaitFor(() =>
        {
            // Flushing on every poll retries a push that came too early, for example before the
            // store answered the previous one.
            run.Link.Flush(StoreCentralRun.StoreID);
            return Status(packageId) == status;
        }, 30);

        /// <summary>
        /// The earliest type-12 request central received (lowest rowid) must come from the hub's
        /// own ComponentID, not from the output gateway.
        /// </summary>
        [Fact]
        public void Hub_asks_central_for_new_objects_when_it_becomes_ready()
        {
            // The first request central gets is the hub's own (the output gateway's comes with its wire handshake, 5 s after
            // it is ready); central answers it by pushing what it held for the store.
            Assert.True(StoreRun.WaitFor(() => run.CentralQuery("SELECT FromServiceID FROM CentralReceivedPackage WHERE StoreID = 1 AND PackageType = 12 ORDER BY rowid LIMIT 1")
                .SingleOrDefault() == run.Config.ComponentID.ToString(), 30), run.Log());
            // The package the run queued before the store started reaches Processed only after the
            // hub's request has made central push it.
            Assert.True(StoreRun.WaitFor(() => Status(run.QueuedBeforeStart) == "Processed", 30), run.Log());
        }

        [Fact]
        public void Business_object_from_central_is_applied_to_the_store_database_and_its_feedback_goes_back()
        {
            // The same Guid is used as the business object id and the package id, so both Status
            // and the SyncGuid lookup find it.
            var id = Guid.NewGuid();
            run.Queue(StoreCentralRun.NewItem(id, "Sent by central"), id);

            Assert.True(PushUntilSettled(id, "Processed"), run.Log());
            Assert.IsType<MELDEZOClientSqlGenerator>(run.Service<MELDEZOStoreBOProcessor>().SqlGenerator);
            // UPPER on the stored SyncGuid and an upper-cased Guid make the match independent of
            // case; a count of exactly 1 also shows the object was applied once.
            Assert.Equal(1L, Convert.ToInt64(run.StoreScalar("SELECT COUNT(1) FROM [Item] WHERE [Description] = @d AND UPPER([SyncGuid]) = @g",
                ("@d", "Sent by central"), ("@g", id.ToString().ToUpperInvariant()))));
        }

        [Fact]
        public void Failed_job_lands_in_the_failed_vault_with_its_error_and_central_hears_of_it()
        {
            var id = Guid.NewGuid();
            // The third argument points the item at a table that does not exist, so applying it
            // fails with the database's "no such table" error.
            run.Queue(StoreCentralRun.NewItem(id, "No table", "NoSuchTable"), id);

            Assert.True(PushUntilSettled(id, "Failed"), run.Log());
            var failed = run.Service<MELDEZOStoreBOProcessor>().Vault.Get<BusinessObjectFailedHolder>(id);
            Assert.Contains("no such table: NoSuchTable", failed.Exception);
            Assert.Contains("no such table: NoSuchTable", run.CentralQuery("SELECT Error FROM CentralOutgoingPackage WHERE PackageId = @id", ("@id", id.ToString())).Single());
            // A failed job moves out of the regular holder, so only the failed holder remains for
            // this id.
            Assert.Null(run.Service<MELDEZOStoreBOProcessor>().Vault.Get<BusinessObjectHolder>(id));
        }

        [Fact]
        public void Failed_package_of_a_group_counts_as_processed_and_failed()
        {
            var vault = run.Service<MELDEZOStoreBOProcessor>().Vault;
            var group = new BusinessObjectGroup { Id = Guid.NewGuid(), Name = "Failed group", TotalGroupPackages = 1 };
            // The group is registered straight in the vault, with no network involved, as if its
            // first package had arrived from central.
            vault.GroupPackageReceived(group, Destination.Central, new Destination(StoreCentralRun.StoreID));

            // Passing false records one failed package; with TotalGroupPackages = 1 it counts as 1
            // processed and 1 failed, and 1 of 1 finishes the group.
            var holder = vault.GroupPackageProcessed(group.Id, false);
            Assert.Equal((1, 1, true), (holder.TotalProcessedPackages, holder.TotalFailedPackages, holder.IsFinish));
        }

        [Fact]
        public async Task Business_object_queued_at_the_store_hub_goes_to_central_and_its_group_status_follows_the_feedback()
        {
            var custom = run.Service<MELDEZOStoreCustomService>();
            // The feedback path names this store, the custom service and a label, so central's
            // feedback for the group comes back to that service.
            var group = new BusinessObjectGroup { Id = Guid.NewGuid(), Name = "Store to central group", TotalGroupPackages = 2,
                FeedbackPath = BusinessObjectGroup.BuildFeedbackPath(new Destination(StoreCentralRun.StoreID), custom.ServiceID, "StoreCentralTest") };
            foreach (var index in new[] { 1, 2 })
            {
                var businessObject = StoreCentralRun.NewItem(Guid.NewGuid(), "Sent by the store " + index);
                // Each object gets its own clone, so setting PackageIndex to 1 or 2 does not
                // change the other object's group.
                businessObject.Group = (BusinessObjectGroup)group.Clone();
                businessObject.Group.PackageIndex = index;
                await custom.HubProxy.AddJobToHolder(businessObject, Guid.NewGuid(), Destination.Central);
            }

            // The output gateway sends business objects only with ReceivedMultiple.
            Assert.True(StoreRun.WaitFor(() => run.CentralQuery("SELECT COUNT(1) FROM CentralReceivedPackage WHERE GroupId = @g AND PackageType = 13", ("@g", group.Id.ToString())).Single() == "2", 30), run.Log());
            // This message is logged only once the feedback for both packages of the group has
            // come back.
            Assert.True(StoreRun.WaitFor(() => run.Log().Contains("Store to central group successfull."), 30), run.Log());
        }

        [Fact]
        public async Task Input_gateway_answers_ping_store_key_and_handshake_as_its_code_says()
        {
            using var client = new HttpClient { BaseAddress = new Uri(run.Config.InputGateways.Single().FullUrl) };
            // The auth headers are added only when a key is given, so the store-key calls go out
            // without them.
            Task<HttpResponseMessage> Post(string path, string body, string key = null)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                if (key != null)
                {
                    request.Headers.Add("AuthStoreID", StoreCentralRun.StoreID.ToString());
                    request.Headers.Add("AuthStoreKey", "Bearer " + key);
                }
                return client.SendAsync(request);
            }

            var ping = await client.GetAsync("/ping");
            // Both the ping body and its Source header must be "1".
            Assert.Equal(("1", "1"), (await ping.Content.ReadAsStringAsync(), ping.Headers.GetValues("Source").Single()));

            // Three cases: the right key for store 1, a wrong key for store 1, and a store id
            // central does not know.
            var valid = await Post("/validateStoreKey", "{\"StoreID\":1,\"StoreKey\":\"store-key\"}");
            var wrong = await Post("/validateStoreKey", "{\"StoreID\":1,\"StoreKey\":\"other\"}");
            var unknown = await Post("/validateStoreKey", "{\"StoreID\":9,\"StoreKey\":\"store-key\"}");
            Assert.Equal((HttpStatusCode.OK, "This is a valid Store Key"), (valid.StatusCode, await valid.Content.ReadAsStringAsync()));
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.Equal((HttpStatusCode.BadRequest, "The StoreID is not defined in CentralDB"), (unknown.StatusCode, await unknown.Content.ReadAsStringAsync()));

            var handshake = new MELDEZOHandshakeDataTransferObject { FromServiceUrl = "https://192.0.2.7:7001", FromDestination = StoreCentralRun.StoreID,
                Destination = StoreCentralRun.StoreID, FromServiceID = Guid.NewGuid(), PackageId = Guid.NewGuid() }.SerializeDTOParam();
            // A handshake carrying the wrong store key is refused before its body matters.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Post("/Handshake", handshake, "other")).StatusCode);
            var accepted = await Post("/Handshake", handshake, StoreCentralRun.StoreKey);
            // The sender's URL comes back with the host it was seen from.
            Assert.Equal((HttpStatusCode.OK, "https://127.0.0.1:7001/"),
                (accepted.StatusCode, (await accepted.Content.ReadAsStringAsync()).DeserializeDTOParam<MELDADEXServiceResult>().StatusMessage));
        }
    }
}
