/*
 * Passes requests for more business objects toward their source. Packages for other destinations
 * are forwarded by the hub, and local ones are sent unchanged to every output gateway serving the
 * request's FromDestination.
 */
using System.Threading.Tasks;
using System.Linq;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubRequestNewBoProcessor : MELDADEXFlashPackageRequestNewBoProcessor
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

    protected override void OnProcessRequestNewBO(RMHDTORequestNewBOPackage package)
    {
        var gateways = Hub.GetOutputGateways(new Destination((int)package.FromDestination));
        // With no gateway for that source, the request is dropped without error.
        if (!gateways.Any())
        {
            return;
        }

        foreach (var gateway in gateways)
        {
            gateway.Send(package);
        }
    }
}
