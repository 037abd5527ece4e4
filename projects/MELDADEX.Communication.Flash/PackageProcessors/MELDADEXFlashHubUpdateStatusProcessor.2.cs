/*
 * Handles status updates at the hub. Packages for other destinations are forwarded; for local ones
 * the hub then recomputes its own state from all recorded sub-service statuses.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
    public class MELDADEXFlashHubUpdateStatusProcessor : MELDADEXFlashPackageUpdateStatusProcessor
    {
        public MELDADEXFlashHub Hub => (MELDADEXFlashHub) InitArgument.Service;

        protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            if (package.Destination != (int) Hub.CurrentDestination)
                return Hub.ForwardDto(package);

            return base.OnReceived(package);
        }

        protected override void GotUpdateStatus(RMHDTOUpdateStatusPackage package)
        {
            base.GotUpdateStatus(package);
            // A status passes if it is this service's own entry or Connected. With sub services X
            // Connected and Y Connecting, the hub reports Connecting. All() is true on an empty
            // dictionary, so no sub services means Connected.
            var allServiceRdy = FlashContext.SubServiceStatuses.Values.All(o =>
                o.ServiceID == Service.ServiceID || o.ServiceState == MELDADEXFlashServiceState.Connected);
            if (allServiceRdy)
                Hub.UpdateState(MELDADEXFlashServiceState.Connected, "Ready for use.");
            else
                Hub.UpdateState(MELDADEXFlashServiceState.Connecting, "Waiting for Sub service ready.");
        }
    }
}
