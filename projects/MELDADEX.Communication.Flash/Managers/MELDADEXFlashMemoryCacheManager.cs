/*
 * Opens the named memory caches of a flash hub and its sub-services. The event cache is named after
 * the hub's component ID, so the hub and every sub-service of one hub config share one cache. One
 * manager is shared through Instance.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Managers;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Managers
{
    public class MELDADEXFlashMemoryCacheManager : MELDADEXMemoryCacheManager<MELDADEXFlashMemoryCacheManagerInitArgument>, IRMHFlashMemoryCacheManager
    {
        #region Properties

        private static MELDADEXFlashMemoryCacheManager instance;

        public static MELDADEXFlashMemoryCacheManager Instance
        {
            get
            {
                if (instance is null)
                    instance = new MELDADEXFlashMemoryCacheManager();

                return instance;
            }
        }

        public MELDADEXFlashHubConfig HubConfig => InitArgument.HubConfig;

        #endregion

        #region Methods

        public IRMHMemoryCache GetEventCache()
        {
            return CreateOrOpen($"{HubConfig.ComponentID}-Events", false);
        }

        #endregion
    }
}
