/*
 * Points the custom service's extension configuration lookup at the store's Extensions folder; the
 * constructor adds nothing to base construction.
 */
using MELDADEX.Central.Communication.Store;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreCustomService : MELDADEXFlashCustomService
    {
        public MELDEZOStoreCustomService()
        {
         
        }

        /// <summary>
        /// Fixed at type initialization, so it stays under the initial AppName.
        /// </summary>
        public override string ExtensionConfigFolder => Constants.ExtensionConfigFolder;
    }
}
