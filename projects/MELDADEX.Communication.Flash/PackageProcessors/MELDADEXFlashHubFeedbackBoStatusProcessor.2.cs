/*
 * Forwards through the hub any package whose destination is not the hub's current destination, so
 * only packages meant for this hub reach the base feedback status processing.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
    public class MELDADEXFlashHubFeedbackBoStatusProcessor : MELDADEXFlashPackageFeedbackBoStatusProcessor
    {
        public MELDADEXFlashHub Hub => (MELDADEXFlashHub) InitArgument.Service;

        protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            if (package.Destination != (int) Hub.CurrentDestination)
                return Hub.ForwardDto(package);

            return base.OnReceived(package);
        }
    }
}
