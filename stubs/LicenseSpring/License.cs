// Stand-in for the LicenseSpring licence-server SDK's licence object (ILicense) and the values it hands out.
// No class implements ILicense here: the stand-in never produces a licence.
using System;

namespace LicenseSpring
{
    public interface ILicense
    {
        LicenseID Id();
        void Check(string channel = null, bool includeExpiredFeatures = false);
        void LocalCheck();
        bool IsValid();
        bool IsTrial();
        LicenseType Type();
        string Status();
        int DaysRemaining();
        DateTime ValidityPeriod();
        DateTime LastCheckDate();
        Customer Owner();
        ProductDetails GetProductDetails();
        int FloatingSlotsCount();
        int FloatingSlotsInUse();
        int FloatingTimeout();
        DateTime FloatingEndDateTime();
        void SetupLicenseWatchdog(LicenseWatchdogSettings settings);
        void Release(bool throwExceptions);
        void Deactivate(bool removeLocalData = false);
    }

    public enum LicenseType
    {
        Perpetual,
        TimeLimited
    }

    public class Customer
    {
        public string Email { get; set; }
    }

    public class ProductDetails
    {
        public string ProductName { get; set; }
    }

    public class LicenseID
    {
        public string Key { get; private set; }

        public static LicenseID FromKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Licence key is empty.", nameof(key));
            return new LicenseID { Key = key.Trim() };
        }
    }

    public class LicenseWatchdogSettings
    {
        public LicenseWatchdogSettings(Action<LicenseSpringException> callback, uint timeout)
        {
            Callback = callback;
            Timeout = timeout;
        }

        public Action<LicenseSpringException> Callback { get; }
        public uint Timeout { get; }
        public bool RunCallbackOnEveryCheck { get; set; }
        public bool HandleNoInternet { get; set; }
        public uint NoInternetTimeout { get; set; }
    }
}
