/*
 * The outcome of one licence check. Ok: the licence is good. Transient: no answer could be had
 * (offline, network error), so the offline grace rules decide. Fatal: the licence system refused
 * the licence; IsFloatingLicense marks a refusal because too many floating seats are in use.
 */
namespace MELDADEX.Licensing
{
    public sealed class LicenseCheckResult
    {
        private LicenseCheckResult(bool isOk, bool isFatal, string message, bool isFloatingLicense)
        {
            IsOk = isOk;
            IsFatal = isFatal;
            Message = message;
            IsFloatingLicense = isFloatingLicense;
        }

        public bool IsOk { get; }
        public bool IsFatal { get; }
        public bool IsTransient => !IsOk && !IsFatal;
        public string Message { get; }
        public bool IsFloatingLicense { get; }

        public static LicenseCheckResult Ok()
        {
            return new LicenseCheckResult(true, false, string.Empty, false);
        }

        public static LicenseCheckResult Transient(string message)
        {
            return new LicenseCheckResult(false, false, message, false);
        }

        public static LicenseCheckResult Fatal(string message, bool isFloatingLicense)
        {
            return new LicenseCheckResult(false, true, message, isFloatingLicense);
        }
    }
}
