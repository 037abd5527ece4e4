using LicenseSpring;
using MELDADEX.Framework;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Contract definition for MELDADEXLicenseSpring class implementations
    /// </summary>
    public interface IRMHLicenseSpring : IRMHLicense, IRMHComponent
    {
        /// <summary>
        /// Gets the active license associated with the application from LicenseSpring licensing server
        /// </summary>
        /// <returns>The active LicenseSpring license</returns>
        ILicense GetLicense();

        /// <summary>
        /// Gets the local license associated with the application
        /// </summary>
        /// <returns>The stored LicenseSpring license</returns>
        ILicense GetLocalLicense();

        /// <summary>
        /// Gets the configuration being used by the license
        /// </summary>
        /// <returns>The LicenseSpring configuration</returns>
        Configuration GetConfiguration();

        /// <summary>
        /// Gets the LicenseSpring license manager
        /// </summary>
        /// <returns>The LicenseSpring license manager instance</returns>
        ILicenseManager GetLicenseManager();
    }
}
