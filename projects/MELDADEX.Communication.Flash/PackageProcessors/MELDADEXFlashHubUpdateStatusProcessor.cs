/*
 * Recomputes the hub's readiness from all known sub-service statuses after the inherited handling
 * of each local status update. Packages for other destinations are forwarded through the hub
 * instead.
 */
using System.Threading.Tasks;
using System.Linq;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubUpdateStatusProcessor : MELDADEXFlashPackageUpdateStatusProcessor
{
    public MELDADEXFlashHub Hub => (MELDADEXFlashHub)InitArgument.Service;

    protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
    {
        if (package.Destination != (int)Hub.CurrentDestination)
        {
            return Hub.ForwardDto(package);
        }
        else
        {
            return base.OnReceived(package);
        }
    }

    protected override void GotUpdateStatus(RMHDTOUpdateStatusPackage package)
    {
        base.GotUpdateStatus(package);

        // The hub's own entry is ignored, so it cannot block readiness, and every other entry must
        // be Ready. An empty status table also counts as ready, because All returns true when
        // there are no elements.
        var isReady = FlashContext.SubServiceStatuses.Values
            .All(o => o.ServiceID == Service.ServiceID || o.ServiceState == MELDADEXFlashServiceState.Ready);
        if (isReady)
        {
            Hub.UpdateState(MELDADEXFlashServiceState.Ready, "Ready for use.");
        }
        else
        {
            Hub.UpdateState(MELDADEXFlashServiceState.WaitingForSubServices, "Waiting for Sub service ready.");
        }
    }
}
