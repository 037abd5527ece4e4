/*
 * Forwards new-object notices meant for other destinations through the hub. For local notices it
 * runs the inherited handling first and then asks the notifying source for more work.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubNotifyNewBoProcessor : MELDADEXFlashPackageNotifyNewBoProcessor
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

    protected override void OnProcessNotifyNewBO(RMHDTONotifyBOPackage package)
    {
        base.OnProcessNotifyNewBO(package);
        // Asks the source for as many objects as the notice announced. For example, a notice with
        // TotalNotifications 3 passes 3 to the request for its FromDestination.
        Hub.RequestNewBO(package.FromDestination, package.TotalNotifications);
    }
}
