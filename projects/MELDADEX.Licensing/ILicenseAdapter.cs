/*
 * The licence engine's view of the licence system. The store assistant's MeldadexLicenseAdapter
 * implements it over the MELDEZOStoreLicense singleton; the engine calls nothing else of it.
 */
using System;

namespace MELDADEX.Licensing
{
    public interface ILicenseAdapter
    {
        bool IsInitialized { get; }

        void Initialize(string apiKey, string sharedKey, string productCode, string licenseFilePath, string mutexName, string instanceName);

        bool IsOnline();

        bool HasLocalLicense();

        /// <summary>
        /// Checks the local licence; never throws, failures come back as Transient or Fatal.
        /// </summary>
        LicenseCheckResult CheckLocalLicense();

        void ActivateByKey(string key);

        LicenseInfo GetLicenseInfo();

        void ApplyInstanceNameHardwareIdSuffixIfPresent();

        /// <summary>
        /// Sorts an exception from the licence system into a fatal or a transient result.
        /// </summary>
        LicenseCheckResult TranslateException(Exception ex);
    }
}
