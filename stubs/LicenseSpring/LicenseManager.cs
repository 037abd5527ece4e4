// Stand-in for the LicenseSpring licence-server SDK's licence manager (ILicenseManager / LicenseManager).
// There is no licence server here: the manager can be initialised, but it never holds, finds or
// activates a licence. CurrentLicense is always null and ActivateLicense always throws.
using System;

namespace LicenseSpring
{
    public interface ILicenseManager
    {
        void Initialize(Configuration configuration, ILicenseStorage storage = null);
        bool IsInitialized();
        ILicense CurrentLicense();
        ILicense ActivateLicense(LicenseID licenseId);
        bool IsOnline(bool useLocalCheckSpan = false);
        void ClearLocalStorage();
    }

    /// <summary>Local licence storage; the stand-in stores nothing.</summary>
    public interface ILicenseStorage
    {
    }

    public class LicenseManager : ILicenseManager
    {
        private static readonly LicenseManager instance = new LicenseManager();
        private Configuration configuration;

        public static ILicenseManager GetInstance() => instance;

        public void Initialize(Configuration configuration, ILicenseStorage storage = null)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public bool IsInitialized() => configuration != null;

        /// <summary>No licence is ever stored, so there is never a current one.</summary>
        public ILicense CurrentLicense()
        {
            RequireInitialized();
            return null;
        }

        /// <summary>Always refuses: there is no licence server to activate a key against.</summary>
        public ILicense ActivateLicense(LicenseID licenseId)
        {
            RequireInitialized();
            if (licenseId == null) throw new ArgumentNullException(nameof(licenseId));
            throw new LicenseSpringException($"Licence activation refused: no licence server is available to this build, so key '{licenseId.Key}' cannot be activated.");
        }

        /// <summary>The licence server is never reachable.</summary>
        public bool IsOnline(bool useLocalCheckSpan = false) => false;

        /// <summary>Nothing is stored locally, so there is nothing to clear.</summary>
        public void ClearLocalStorage()
        {
            RequireInitialized();
        }

        private void RequireInitialized()
        {
            if (configuration == null) throw new LicenseSpringException("LicenseManager is not initialized.");
        }
    }
}
