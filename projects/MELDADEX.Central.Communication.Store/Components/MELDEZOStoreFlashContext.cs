/*
 * Store flash context, used as a single lazily created instance. Before base initialization, it
 * builds licence settings from the hub config and uses the Constants defaults for anything
 * missing. It also narrows routing: a multi-target destination collapses to central only, and when
 * a destination has no vaults, central's vaults are used.
 */
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Events;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreFlashContext : MELDADEXFlashContext
    {
        private static MELDEZOStoreFlashContext instance;
        public static new MELDEZOStoreFlashContext Instance
        {
            get
            {
                instance ??= new MELDEZOStoreFlashContext();
                return instance;
            }
        }
        public MELDEZOStoreLicenseSetting LicenseSetting { get; set; }
        /// <summary>
        /// Relies on the config manager already having loaded its hub config, since
        /// AdditionalSettings is dereferenced directly.
        /// </summary>
        protected override void OnInitialize(MELDADEXFlashContextInitArgument argument)
        {
            // Initialize license settings
            var configLicense = MELDEZOStoreConfigManager.Instance
                                                     .SpecificHubConfig
                                                     .AdditionalSettings
                                                     .LisenceSpring;

            //Store license setting from storeconfig to context 
            if (configLicense is not null 
                && string.IsNullOrWhiteSpace(configLicense.ApiKey) is false 
                && string.IsNullOrWhiteSpace(configLicense.SharedKey) is false)
            {
                // This shares the config's object rather than copying it, so the numeric defaults
                // filled below are also written into the hub config's settings.
                LicenseSetting = configLicense;
            }
            else {
                // Used when either key is blank, even if the other is set; the numeric values
                // below may still come from the config.
                LicenseSetting = new MELDEZOStoreLicenseSetting()
                {
                    ApiKey = Constants.ApiKey,
                    SharedKey = Constants.SharedKey
                };
            }

            // Each numeric setting falls back on its own, with 0 treated as unset; for example, a
            // configured WatchDogInterval of 600 stays 600, while 0 or a missing section gives
            // 2400.
            LicenseSetting.WatchDogInterval = configLicense is not null && configLicense.WatchDogInterval != 0 ? configLicense.WatchDogInterval : Constants.WatchDogInterval;
            LicenseSetting.PanicHeartbeat = configLicense is not null && configLicense.PanicHeartbeat != 0 ? configLicense.PanicHeartbeat : Constants.PanicHeartbeat;
            LicenseSetting.GraceHeartbeat = configLicense is not null && configLicense.GraceHeartbeat != 0 ? configLicense.GraceHeartbeat : Constants.GraceHeartbeat;
            LicenseSetting.GracePeriod = configLicense is not null && configLicense.GracePeriod != 0 ? configLicense.GracePeriod : Constants.GracePeriod;

            // Base initialization runs only after LicenseSetting is fully populated.
            base.OnInitialize(argument);
        }

        protected override IEnumerable<Destination> OnBreakdownDestination(Destination destination)
        {
            // A single destination passes through unchanged; any other destination yields only
            // central, not its individual members.
            if (destination.IsSingleDestination)
            {
                yield return destination;
                yield break;
            }
            yield return Destination.Central;
        }
        protected override IEnumerable<IRMHFlashVault> OnGetRelatedVaults(Destination destination)
        {
            var result= base.OnGetRelatedVaults(destination);
            // A null or empty result means the destination has no vaults of its own, so central's
            // vaults serve it instead.
            if(result is object && result.Any())
            {
                return result;
            }
            return base.OnGetRelatedVaults(Destination.Central);
        }
    }
}
