/*
 * Supplies one store-side proxy manager, created on first access; the new Instance hides the base
 * Instance for callers that use this type.
 */
using MELDADEX.Communication.Flash.Managers;

namespace MELDADEX.Central.Communication.Store.Managers
{
    public class MELDEZOStoreServiceProxyManager : MELDADEXFlashServiceProxyManager
    {
        private static MELDEZOStoreServiceProxyManager instance;
        public static new MELDEZOStoreServiceProxyManager Instance
        {
            get
            {
                instance ??= new MELDEZOStoreServiceProxyManager();
                return instance;
            }
        }
    }
}
