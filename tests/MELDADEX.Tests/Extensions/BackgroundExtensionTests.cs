/*
 * Exercises two background extensions of the store's custom service through StoreHost.
 * GroupFeedback delivers a group-status package from Central to the custom service, naming a
 * module and a package. The SyncHelper test expects an upload only for feedback naming the
 * SyncHelper module, with package name "TO-9/3" matching the inserted PONumber TO-9 and POType 3.
 * The log-cleaner test creates dated log folders 30 and 2 days old, runs the cleaner once and
 * waits for the old folder to go.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using Xunit;

namespace MELDADEX.Tests.Extensions
{
    // The background extensions the custom service composes from Extensions/.
    [Collection("StoreExtensions")]
    public class BackgroundExtensionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own store, torn down in
        /// Dispose.
        /// </summary>
        private readonly StoreHost store = new StoreHost();

        public void Dispose() => store.Dispose();

        private void GroupFeedback(string moduleName, string packageName) =>
            store.Deliver(new RMHDTOFeedbackBoGroupStatusPackage
            {
                FromDestination = Destination.Central,
                ToDestination = store.Config.Destination,
                ToService = store.Config.CustomService.ComponentID,
                PackageId = Guid.NewGuid(),
                ModuleName = moduleName,
                PackageName = packageName,
                GroupName = "Transfer order " + packageName,
                Total = 1,
                TotalProcessed = 1
            }.SerializePackage());

        [Fact]
        public void SyncHelper_uploads_the_purchase_order_named_by_a_group_feedback_for_its_module()
        {
            var order = Guid.NewGuid();
            store.Execute("INSERT INTO [PurchaseOrder] ([PONumber], [POType], [Status], [SyncGuid]) VALUES ('TO-9', 3, 1, @SyncGuid)", ("@SyncGuid", order));

            // Feedback for another module comes first, so the single upload that follows can only
            // come from the SyncHelper feedback.
            GroupFeedback("MELDEZO Worksheet Extension - Store Side", "TO-9/3");
            Assert.Empty(store.SentToCentral());
            GroupFeedback("MELDADEX SyncHelper Extension - Store Side", "TO-9/3");

            var sent = Assert.Single(store.SentToCentral(1));
            var job = Assert.Single(BusinessObject.ParseDataString(sent.Data).Jobs);
            Assert.Equal(("PurchaseOrder", order), (job.Table, Guid.Parse(job.Fields.Single(o => o.Name == "SyncGuid").Value)));
        }

        [Fact]
        public void Log_cleaner_removes_the_log_folders_older_than_the_configured_days()
        {
            var logs = Path.Combine(store.Folder, "Logs");
            var old = Directory.CreateDirectory(Path.Combine(logs, DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"))).FullName;
            File.WriteAllText(Path.Combine(old, "Store.log"), "old");
            // The folder's last-write time is moved back too, so both its name and its time are 30
            // days old.
            Directory.SetLastWriteTime(old, DateTime.Now.AddDays(-30));
            var recent = Directory.CreateDirectory(Path.Combine(logs, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"))).FullName;

            store.Custom.Context.BackgroundExtensions["MELDEZO Log Cleaner"].Execute();
            // Waits up to 50 × 100 ms for the old folder to disappear after Execute returns.
            for (var wait = 0; wait < 50 && Directory.Exists(old); wait++) Thread.Sleep(100);

            // The configured limit is 7 days, so the 30-day folder is past it and the 2-day one is
            // not; the current log folder must survive.
            Assert.Equal(7, store.Config.RuntimeConfig.EventLimitDays);
            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(recent));
            Assert.True(Directory.Exists(store.Logger.LogFolder));
        }
    }
}
