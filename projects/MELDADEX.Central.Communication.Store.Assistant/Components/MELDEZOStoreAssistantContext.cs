/*
 * Store assistant context singleton that resolves the LicenseSpring settings during initialization
 * and then hands over to base initialization. Hub keys are used only as a pair, when both ApiKey
 * and SharedKey are non-blank; otherwise both keys come from Constants. Each timing value is then
 * chosen on its own: the hub value when non-zero, otherwise the Constants value.
 */
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Central.Communication.Store.Managers;
using System.Linq;

namespace MELDADEX.Central.Communication.Store.Assistant.Components
{
    public class MELDEZOStoreAssistantContext : MELDEZOAssistantContext
    {
        #region " Singleton "

        private static MELDEZOStoreAssistantContext instance;
        public static MELDEZOStoreAssistantContext Instance
        {
            get
            {
                if (instance == null) { instance = new MELDEZOStoreAssistantContext(); }
                return instance;
            }
        }

        /// <summary>
        /// Filled by OnInitialize, so it stays null until the context is initialized.
        /// </summary>
        public MELDEZOStoreLicenseSetting LicenseSetting { get; set; }
        
        protected override void OnInitialize(MELDADEXFlashContextInitArgument argument)
        {
            // LicenseSpring key/secret come from the hub config's additional settings,
            // falling back to Constants when absent.
            var hubLicenseSetting = MELDEZOStoreConfigManager.Instance.SpecificHubConfig.AdditionalSettings.LisenceSpring;
            if (hubLicenseSetting != null
                && !string.IsNullOrWhiteSpace(hubLicenseSetting.ApiKey)
                && !string.IsNullOrWhiteSpace(hubLicenseSetting.SharedKey))
            {
                // The hub's own object is assigned rather than copied, so the timing assignments
                // below write into that same hub settings instance.
                LicenseSetting = hubLicenseSetting;
            }
            else
            {
                LicenseSetting = new MELDEZOStoreLicenseSetting()
                {
                    ApiKey = Constants.ApiKey,
                    SharedKey = Constants.SharedKey
                };
            }
            // Zero means unset. For example, a hub WatchDogInterval of 0 yields
            // Constants.WatchDogInterval, while a non-zero hub value is kept. A missing hub
            // section sends all four values to Constants.
            LicenseSetting.WatchDogInterval = hubLicenseSetting != null && hubLicenseSetting.WatchDogInterval != 0 ? hubLicenseSetting.WatchDogInterval : Constants.WatchDogInterval;
            LicenseSetting.PanicHeartbeat = hubLicenseSetting != null && hubLicenseSetting.PanicHeartbeat != 0 ? hubLicenseSetting.PanicHeartbeat : Constants.PanicHeartbeat;
            LicenseSetting.GraceHeartbeat = hubLicenseSetting != null && hubLicenseSetting.GraceHeartbeat != 0 ? hubLicenseSetting.GraceHeartbeat : Constants.GraceHeartbeat;
            LicenseSetting.GracePeriod = hubLicenseSetting != null && hubLicenseSetting.GracePeriod != 0d ? hubLicenseSetting.GracePeriod : Constants.GracePeriod;
            // LicenseSetting is complete before base initialization runs.
            base.OnInitialize(argument);
        }
        #endregion
    }
}
