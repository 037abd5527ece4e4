/*
 * Routes bo-status feedback: a package whose destination is not the hub's current destination is
 * forwarded through the hub unchanged, and only packages for this destination reach the inherited
 * status handling.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubFeedbackBoStatusProcessor : MELDADEXFlashPackageFeedbackBoStatusProcessor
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
}
