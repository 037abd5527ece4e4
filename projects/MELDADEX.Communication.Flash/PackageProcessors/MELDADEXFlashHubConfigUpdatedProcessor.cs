/*
 * Forwards config-updated packages whose destination differs from the hub's current destination
 * through the hub, so only packages for this destination reach the inherited config handling.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubConfigUpdatedProcessor : MELDADEXFlashPackageConfigUpdatedProcessor
{
    public MELDADEXFlashHub Hub => (MELDADEXFlashHub)InitArgument.Service;

    protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
    {
        if (package.Destination != (int)Hub.CurrentDestination)
        {
            return Hub.ForwardDto(package);
        }

        return base.OnReceived(package);
    }
}
