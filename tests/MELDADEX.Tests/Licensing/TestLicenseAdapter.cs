using System;
using MELDADEX.Licensing;

namespace MELDADEX.Tests.Licensing
{
    /// <summary>
    /// A licence system the test sets by hand: online or not, a local licence or not, and the
    /// result its check gives.
    /// </summary>
    internal class TestLicenseAdapter : ILicenseAdapter
    {
        /// <summary>
        /// The defaults describe the good case: online, a local licence present and a passing
        /// check. A test changes only the field its case needs.
        /// </summary>
        public bool Online = true;
        public bool LocalLicense = true;
        public LicenseCheckResult Result = LicenseCheckResult.Ok();

        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Ignores every argument and only records that it was called, so a test can check that the
        /// code initialises the adapter.
        /// </summary>
        public void Initialize(string apiKey, string sharedKey, string productCode, string licenseFilePath, string mutexName, string instanceName) { IsInitialized = true; }
        public bool IsOnline() { return Online; }
        public bool HasLocalLicense() { return LocalLicense; }
        public LicenseCheckResult CheckLocalLicense() { return Result; }
        public void ActivateByKey(string key) { }
        public LicenseInfo GetLicenseInfo() { return new LicenseInfo(); }
        public void ApplyInstanceNameHardwareIdSuffixIfPresent() { }
        /// <summary>
        /// Any exception becomes a transient result carrying the exception's message, never a hard
        /// failure.
        /// </summary>
        public LicenseCheckResult TranslateException(Exception ex) { return LicenseCheckResult.Transient(ex.Message); }
    }

    /// <summary>
    /// Each text is short and distinct, so a test can tell which message the code chose.
    /// </summary>
    internal class TestLicenseMessages : ILicenseMessages
    {
        public string CannotStartOfflineGraceNotInitialized => "not initialized";
        public string CannotStartOfflineGraceExpired => "start expired";
        public string CannotRestoreInternetAfterGrace => "after grace";
        public string LicenseMessageTitle => "title";
        public string ExceededMaxSimultaneousUser => "too many users";
        /// <summary>
        /// The TimeSpan is appended in its default format, so five minutes reads 00:05:00.
        /// </summary>
        public string FormatCannotRestoreInternetInGrace(TimeSpan remaining) { return "Remaining time to use MELDADEX: " + remaining; }
        public string FormatGracePeriodStartedPopup(string timeDisplay) { return timeDisplay; }
    }
}
