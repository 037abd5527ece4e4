/*
 * Routes a request-new-BO package. One from this service's own destination is forwarded through
 * the output gateway, and any other makes the gateway call SendoutNewBO for the requesting
 * destination.
 */
using _Gateway = MELDADEX.Communication.Flash.Components.MELDADEXFlashOutputGateway;

using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputRequestNewBoProcessor : MELDADEXFlashPackageRequestNewBoProcessor
{
    public _Gateway OutputGateway => (_Gateway)this.InitArgument.Service;

    protected override void OnProcessPackage(IRMHDataTransferObject package)
    {
        // The early return keeps a self-originated request from also triggering SendoutNewBO.
        if ( package.FromDestination == (int)this.Service.CurrentDestination )
        {
            this.OutputGateway.ForwardDTO(package);

            return;
        }

        this.OutputGateway.SendoutNewBO(package.FromDestination);
    }
}
