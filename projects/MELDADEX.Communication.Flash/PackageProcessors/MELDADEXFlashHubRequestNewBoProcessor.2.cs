/*
 * Handles new-bo requests at the hub. Packages for other destinations are forwarded; a local
 * request is passed on toward the destination it came from through that destination's output
 * gateways.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
    public class MELDADEXFlashHubRequestNewBoProcessor : MELDADEXFlashPackageRequestNewBoProcessor
    {
        public MELDADEXFlashHub Hub => (MELDADEXFlashHub) InitArgument.Service;

        protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            if (package.Destination != (int) Hub.CurrentDestination)
                return Hub.ForwardDto(package);

            return base.OnReceived(package);
        }

        /// <summary>
        /// Replaces the inherited request handling without calling base. With no gateway for
        /// FromDestination, the request is dropped silently.
        /// </summary>
        protected override void OnProcessRequestNewBO(RMHDTORequestNewBOPackage package)
        {
            var outputGateways =
                Hub.GetOutputGateways(new Destination((int) package.FromDestination));
            if (!outputGateways.Any())
                return;
            foreach (var outputGateway in outputGateways) outputGateway.Send(package);
        }
    }
}
