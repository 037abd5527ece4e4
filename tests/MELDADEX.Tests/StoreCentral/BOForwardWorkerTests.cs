/*
 * Checks the bridge's forwarding worker end to end against the hub input gateway of the store and
 * central that StoreCentralRun runs in-process. Two business objects go into a fresh bridge vault
 * addressed to central, and the worker runs once. The test then expects an empty vault and both
 * objects received at central. The collection attribute makes it share that fixture and run
 * serially with the other store-central tests.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.FlashBridge;
using MELDADEX.Central.FlashBridge.Application.Arguments;
using MELDADEX.Central.FlashBridge.Application.Components;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Tests.FlashBridge;
using MELDADEX.Tests.Store;
using Xunit;

namespace MELDADEX.Tests.StoreCentral
{
    // The bridge app's forwarding job, the part of the bridge app that runs behind its tray icon, against the store's hub input gateway.
    [Collection("StoreCentral")]
    public class BOForwardWorkerTests
    {
        private readonly StoreCentralRun run;

        public BOForwardWorkerTests(StoreCentralRun run)
        {
            this.run = run;
        }

        [Fact]
        public async Task Forwards_the_bridge_vault_to_the_hub_and_drops_what_the_hub_acknowledged()
        {
            var folder = MELDADEXFlashBridgeTests.NewFolder();
            try
            {
                var bridge = MELDADEXFlashBridgeTests.NewBridge(StoreCentralRun.StoreID, folder);
                var names = new[] { "Bridge item 1", "Bridge item 2" };
                foreach (var name in names)
                {
                    await bridge.AddJobToHolder(MELDADEXFlashBridgeTests.NewItem(name, Guid.NewGuid(), "1.00"), Destination.Central);
                }
                // This precondition matters: both jobs sit in the vault before the worker runs, so
                // an empty vault afterwards can only come from the worker.
                Assert.Equal(2, MELDADEXFlashBridgeTests.OpenVault(StoreCentralRun.StoreID, folder).GetAll<BusinessObjectHolder>().Count());

                var worker = new BOForwardWorker();
                // The vault folder is passed with a trailing separator, as the fixture passes
                // folders to its services.
                worker.Initialize(new BOForwardWorkerInitArgument { VaultConnectionString = Constants.GetVaultConnectionString(StoreCentralRun.StoreID), VaultFolder = folder + Path.DirectorySeparatorChar,
                    CurrentDestination = new Destination(StoreCentralRun.StoreID), HubInputUrl = run.Config.InputGateways.Single().FullUrl, Logger = run.Logger });
                // The worker signals its end only through the completed event. The
                // TaskCompletionSource makes that awaitable, and a non-null Error means the run
                // threw.
                var done = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
                worker.RunWorkerCompleted += (sender, e) => done.SetResult(e);
                worker.RunWorkerAsync();
                Assert.Null((await done.Task).Error);

                Assert.True(worker.IsConnected);
                // A newly opened vault reads what the worker left on disk.
                Assert.Empty(MELDADEXFlashBridgeTests.OpenVault(StoreCentralRun.StoreID, folder).GetAll<BusinessObjectHolder>());
                // Acknowledged means the hub holds them: they go on to central.
                Assert.True(StoreRun.WaitFor(() => names.All(run.CentralQuery("SELECT PackageName FROM CentralReceivedPackage WHERE PackageType = 13").Contains), 30), run.Log());
            }
            finally
            {
                // This runs even when an assertion fails, so each test's vault folder is always
                // removed.
                Directory.Delete(folder, true);
            }
        }
    }
}
