/*
 * Changes how a received new-business-object package becomes a holder: packages addressed to the
 * global catalog keep their own target instead of the destination supplied by the caller.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Events;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Communication.Flash.PackageProcessors;

namespace MELDADEX.Central.Communication.Store.PackageProcessors
{
    public class MELDADEXStoreHubReceiveNewBoProcessor : MELDADEXFlashHubReceiveNewBoProcessor
    {
        protected override BusinessObjectHolder BuildBOHolder(RMHDTOReceiveNewBOPackage package, Destination destination)
        {
            // Cast so that the raw package target can be compared with the enum; any other target
            // falls through to the caller's destination.
            if ((Destination)package.ToDestination == Destination.GlobalCatalog)
            {
                return base.BuildBOHolder(package, package.ToDestination);
            }
            return base.BuildBOHolder(package, destination);
        }
    }
}
