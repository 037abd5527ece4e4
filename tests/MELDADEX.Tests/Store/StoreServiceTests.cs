/*
 * Runs against the store service that the StoreRun fixture starts once for this class. One test
 * waits for the hub's ready line and checks that the BO processor handshook. The other kills the
 * BO processor's process and waits for the hub's monitor to restart it.
 */
using System.Linq;
using System.ServiceProcess;
using MELDADEX.Communication.Flash.Enums;
using Xunit;

namespace MELDADEX.Tests.Store
{
    public class StoreServiceTests : IClassFixture<StoreRun>
    {
        private readonly StoreRun run;

        public StoreServiceTests(StoreRun run)
        {
            this.run = run;
        }

        [Fact]
        public void HubIsReadyOnceItsSubServicesHaveHandshakenOverLoopback()
        {
            // The hub's log is the failure message, so a timeout shows how far startup got;
            // WaitFor polls every half second for up to 90 s.
            Assert.True(StoreRun.WaitFor(() => run.Log(MELDADEXFlashServiceType.Hub).Contains("State updated: Ready: Ready for use.")), run.Log(MELDADEXFlashServiceType.Hub));
            Assert.Contains("State updated: Ready: Handshake successfull, ready for use.", run.Log(MELDADEXFlashServiceType.BoProcessor));
        }

        [Fact]
        public void ServiceMonitorRestartsASubServiceNoLongerSeen()
        {
            var name = run.Config.BoProcessors.Single().ServiceName;
            Assert.True(StoreRun.WaitFor(() => run.Log(MELDADEXFlashServiceType.Hub).Contains("State updated: Ready: Ready for use.")), run.Log(MELDADEXFlashServiceType.Hub));
            var pid = run.Pid(name);

            // Killed, it sends no last status: the hub only stops seeing it.
            System.Diagnostics.Process.GetProcessById(pid).Kill();

            // Both parts are needed: the record must name a new process, and the service must be
            // back to Running.
            Assert.True(StoreRun.WaitFor(() => run.Pid(name) != pid && new ServiceController(name).Status == ServiceControllerStatus.Running), run.Log(MELDADEXFlashServiceType.Hub));
            Assert.Contains($"Lost connection with {name}", run.Log(MELDADEXFlashServiceType.Hub));
        }
    }
}
