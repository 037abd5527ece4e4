/*
 * A request that comes from the service's own current destination is forwarded through the
 * gateway. A request from any other destination has the gateway send out a new BO to that
 * destination.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputRequestNewBoProcessor : MELDADEXFlashPackageRequestNewBoProcessor
{
    public MELDADEXFlashOutputGateway OutputGateway => (MELDADEXFlashOutputGateway)InitArgument.Service;

    protected override void OnProcessPackage(IRMHDataTransferObject package)
    {
        if (package.FromDestination == (int)Service.CurrentDestination)
        {
            OutputGateway.ForwardDTO(package);
            return;
        }

        // The sender's destination number is the target here.
        OutputGateway.SendoutNewBO(package.FromDestination);
    }
}
