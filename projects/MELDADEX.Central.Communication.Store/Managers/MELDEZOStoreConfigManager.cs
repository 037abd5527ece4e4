/*
 * Store-specific configuration manager, used as a single lazily created instance. It prefixes
 * destination names, names the service, and fills the hub's destination from the store's own
 * database before the base validation runs. When a file is read, it guarantees that a store
 * settings object exists.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Store.Managers
{
    public class MELDEZOStoreConfigManager : MELDADEXFlashConfigManager<MELDEZOStoreHubConfig>
    {
        /// <summary>
        /// Created on first read of Instance and reused afterwards.
        /// </summary>
        private static MELDEZOStoreConfigManager instance;
        public static MELDEZOStoreConfigManager Instance
        {
            get
            {
                instance ??= new MELDEZOStoreConfigManager();
                return instance;
            }
        }

        /// <summary>
        /// Prepends the fixed prefix with no space, while the friendly name below uses a space; if
        /// the base returns Central, these give the prefix joined to Central and the prefix, a
        /// space, then Central.
        /// </summary>
        protected override string GetDestinationName(Destination destination)
        {
            return "MELDADEX" + base.GetDestinationName(destination);
        }

        protected override string GetDestinationFriendlyName(Destination destination)
        {
            return "MELDADEX " + base.GetDestinationFriendlyName(destination);
        }

        /// <summary>
        /// Captured when the singleton is constructed, so a later SetAppName does not change this
        /// default.
        /// </summary>
        public override string DefaultConfigFile { get; protected set; } = Constants.ConfigFile;

        protected override MELDEZOStoreHubConfig OnCreateHubConfig()
        {
            var config = base.OnCreateHubConfig();
            config.ServiceName = "MELDADEX Store Hub";
            return config;
        }

        protected override async Task OnValidateAndRepairConfigFile(MELDEZOStoreHubConfig hubConfig)
        {
            // The store ID is looked up first so that the base validation and repair already see
            // the store's own destination rather than whatever the file held.
            var storeID = await StoreListHelper.GetCurrentStoreID(hubConfig.MainDatabaseConnectionString);
            hubConfig.Destination = new Destination(storeID);
            await base.OnValidateAndRepairConfigFile(hubConfig);
        }

        protected override MELDEZOStoreHubConfig ReadConfig(string configFile)
        {
            var config = base.ReadConfig(configFile);
            // A file without this section still yields a settings object; the flash context reads
            // AdditionalSettings.LisenceSpring without a null check.
            if (config.AdditionalSettings == null)
            {
                config.AdditionalSettings = new MELDEZOStoreSetting();
            }
            return config;
        }

    }
}
