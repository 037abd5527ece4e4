/*
 * Builds the licence settings from the store hub configuration, falling back to built-in
 * constants. It uses the configured API and shared keys only when both are non-blank. Each timing
 * value is taken from the configuration unless it is zero. The base initialisation runs
 * afterwards.
 */
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Arguments;

namespace MELDADEX.Central.Communication.Store.Assistant.Components
{
    public class MELDEZOStoreAssistantContext : MELDEZOAssistantContext
    {
        #region Members

        private static MELDEZOStoreAssistantContext instance;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access; every later call returns the same object.
        /// </summary>
        public static MELDEZOStoreAssistantContext Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new MELDEZOStoreAssistantContext();
                }

                return instance;
            }
        }

        /// <summary>
        /// Filled in during OnInitialize, then read by the controller's licence setup.
        /// </summary>
        public MELDEZOStoreLicenseSetting LicenseSetting { get; set; }
        #endregion

        #region Life Cycle Methods

        protected override void OnInitialize(MELDADEXFlashContextInitArgument argument)
        {
            MELDEZOStoreLicenseSetting licenseSpring = MELDEZOStoreConfigManager.Instance.SpecificHubConfig.AdditionalSettings.LisenceSpring;
            // Both keys must be present; a config that supplies only one is ignored and both
            // defaults are used.
            if(licenseSpring != null &&
                !string.IsNullOrWhiteSpace(licenseSpring.ApiKey) &&
                !string.IsNullOrWhiteSpace(licenseSpring.SharedKey))
            {
                this.LicenseSetting = licenseSpring;
            }
            else
            {
                this.LicenseSetting = new MELDEZOStoreLicenseSetting()
                {
                    ApiKey = Constants.ApiKey,
                    SharedKey = Constants.SharedKey
                };
            }

            // Zero means not configured. A WatchDogInterval of 0 takes the constant, while 30
            // stays 30. Timing values still come from the config even when the keys fell back.
            // When the config object was adopted above, these writes go into that same object.
            this.LicenseSetting.WatchDogInterval = licenseSpring != null && licenseSpring.WatchDogInterval != 0 ? licenseSpring.WatchDogInterval : Constants.WatchDogInterval;
            this.LicenseSetting.PanicHeartbeat = licenseSpring != null && licenseSpring.PanicHeartbeat != 0 ? licenseSpring.PanicHeartbeat : Constants.PanicHeartbeat;
            this.LicenseSetting.GraceHeartbeat = licenseSpring != null && licenseSpring.GraceHeartbeat != 0 ? licenseSpring.GraceHeartbeat : Constants.GraceHeartbeat;
            this.LicenseSetting.GracePeriod = licenseSpring != null && licenseSpring.GracePeriod != 0.0 ? licenseSpring.GracePeriod : Constants.GracePeriod;

            // Runs last, after LicenseSetting is complete.
            base.OnInitialize(argument);
        }
        #endregion
    }
}
