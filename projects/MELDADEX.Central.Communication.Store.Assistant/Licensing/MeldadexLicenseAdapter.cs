/*
 * Implements the engine's licence adapter by forwarding every call to the shared MELDEZOStoreLicense
 * singleton, which Initialize must set up before the other members are used. Initialize fills any
 * blank setting from Constants. CheckLocalLicense runs a local check and passes any exception
 * through TranslateException. TranslateException turns LicenseSpring exceptions into
 * LicenseCheckResult values, either fatal or transient. GetLicenseInfo and the hardware-ID suffix
 * read the same singleton's configuration and instance name.
 */
using LicenseSpring;
using MELDADEX.Framework.Arguments;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Licensing;
using System;

namespace MELDADEX.Central.Communication.Store.Assistant.Licensing
{
    /// <summary>
    /// Backs the engine <see cref="ILicenseAdapter"/> with the
    /// <see cref="MELDEZOStoreLicense"/> singleton.
    /// </summary>
    internal class MeldadexLicenseAdapter : ILicenseAdapter
    {
        /// <summary>
        /// Set only after MELDEZOStoreLicense initialization returns, so the flag stays false if that
        /// call throws.
        /// </summary>
        private bool _initialized = false;
        public bool IsInitialized => _initialized;

        public void Initialize(string apiKey, string sharedKey, string productCode, string licenseFilePath, string mutexName, string instanceName)
        {
            // Each blank or whitespace argument falls back to its Constants value, e.g.
            // productCode "  " becomes Constants.ProductCode. LicenseFilePath is always
            // Constants.LicensingAppFolder, whatever licenseFilePath holds.
            MELDADEXLicenseSpringInitArgument argument = new MELDADEXLicenseSpringInitArgument()
            {
                ApiKey = string.IsNullOrWhiteSpace(apiKey) ? Constants.ApiKey : apiKey,
                SharedKey = string.IsNullOrWhiteSpace(sharedKey) ? Constants.SharedKey : sharedKey,
                ProductCode = string.IsNullOrWhiteSpace(productCode) ? Constants.ProductCode : productCode,
                LicenseFilePath = Constants.LicensingAppFolder,
                MutexName = string.IsNullOrWhiteSpace(mutexName) ? "Global\\MELDEZOStoreAssistant" : mutexName,
                Logger = MELDEZOLogger.Instance
            };

            MELDEZOStoreLicense.Instance.Initialize(argument);
            _initialized = true;
        }

        public bool IsOnline()
        {
            var mgr = MELDEZOStoreLicense.Instance.GetLicenseManager();
            // A missing licence manager counts as offline instead of throwing.
            return mgr != null && mgr.IsOnline(useLocalCheckSpan: false);
        }

        public bool HasLocalLicense()
        {
            return MELDEZOStoreLicense.Instance.GetLocalLicense() != null;
        }

        public LicenseCheckResult CheckLocalLicense()
        {
            var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
            var mgr = MELDEZOStoreLicense.Instance.GetLicenseManager();
            // A missing licence or manager is reported as transient, not fatal, so an unactivated
            // machine does not get a fatal result from this method.
            if (license == null || mgr == null)
            {
                return LicenseCheckResult.Transient("No local license");
            }
            try
            {
                // Check signals failure by throwing. Every exception goes through
                // TranslateException, so this method always returns a result and never throws from
                // the check.
                license.Check(null, false);
                return LicenseCheckResult.Ok();
            }
            catch (Exception ex)
            {
                return TranslateException(ex);
            }
        }

        public void ActivateByKey(string key)
        {
            try
            {
                var mgr = MELDEZOStoreLicense.Instance.GetLicenseManager();
                // Does nothing when there is no manager or the key is blank. Exceptions from
                // activation are caught here, so callers see the outcome only through later calls
                // such as HasLocalLicense or CheckLocalLicense.
                if (mgr != null && !string.IsNullOrWhiteSpace(key))
                {
                    mgr.ActivateLicense(LicenseID.FromKey(key));
                }
            }
            catch
            {
            }
        }

        public LicenseInfo GetLicenseInfo()
        {
            var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
            if (license == null)
            {
                // With no local licence, only Mode is set. Every other field keeps its default.
                return new LicenseInfo { Mode = "Unregistered" };
            }
            // ExpiryDate is always null. Details carries the licence key, and Mode is "Trial" or
            // "Registered" depending on IsTrial.
            return new LicenseInfo
            {
                Mode = license.IsTrial() ? "Trial" : "Registered",
                ExpiryDate = null,
                Details = license.Id()?.Key,
                HardwareId = MELDEZOStoreLicense.Instance.GetConfiguration()?.HardwareID,
                InstanceName = MELDEZOStoreLicense.Instance.InstanceName
            };
        }

        /// <summary>
        /// Appends the InstanceName to the LicenseSpring HardwareID.
        /// No-op when no InstanceName is configured.
        /// </summary>
        public void ApplyInstanceNameHardwareIdSuffixIfPresent()
        {
            var config = MELDEZOStoreLicense.Instance.GetConfiguration();
            if (!string.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
            {
                // Example: HardwareID "ABC" with InstanceName "Till2" gives "ABC_Till2".
                config.ExtendedOptions.HardwareID = config.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
            }
        }

        /// <summary>
        /// Type tests run in order and the first match wins. The six licence-state exceptions are
        /// fatal with isFloatingLicense false. NetworkException is transient with a grace-period
        /// message. Any other exception is transient and carries its own message.
        /// </summary>
        public LicenseCheckResult TranslateException(Exception ex)
        {
            if (ex is MaxFloatingReachedException)
            {
                return LicenseCheckResult.Fatal("Maximum concurrent licenses reached", isFloatingLicense: false);
            }
            if (ex is DeviceNotLicensedException)
            {
                // Only for DeviceNotLicensedException, the manager's local storage is also
                // cleared. Any failure of that cleanup is ignored, so the fatal result is still
                // returned.
                try
                {
                    MELDEZOStoreLicense.Instance.GetLicenseManager()?.ClearLocalStorage();
                }
                catch
                {
                }
                return LicenseCheckResult.Fatal("Device not licensed - please activate", isFloatingLicense: false);
            }
            if (ex is LicenseDisabledException)
            {
                return LicenseCheckResult.Fatal("License is disabled", isFloatingLicense: false);
            }
            if (ex is LicenseInactiveException)
            {
                return LicenseCheckResult.Fatal("License is inactive", isFloatingLicense: false);
            }
            if (ex is LicenseDeletedException)
            {
                return LicenseCheckResult.Fatal("License has been deleted", isFloatingLicense: false);
            }
            if (ex is TrialLicenseExpiredException)
            {
                return LicenseCheckResult.Fatal("Trial license has expired", isFloatingLicense: false);
            }
            if (ex is NetworkException)
            {
                return LicenseCheckResult.Transient("Network error - running in grace period");
            }
            return LicenseCheckResult.Transient(ex.Message);
        }
    }
}
