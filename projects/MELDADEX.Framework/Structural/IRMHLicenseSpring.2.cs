/*
 * Exposes the LicenseSpring objects behind a licensed component: the validated or unvalidated
 * current license, the configuration and the license manager. Each of these may be null when
 * initialization did not complete.
 */
using LicenseSpring;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Defines license management operations for retrieving, validating, and configuring license information.
    /// This interface extends the base license functionality by providing access to LicenseSpring-specific
    /// license objects, configuration, and license manager integration.
    /// </summary>
    public interface IRMHLicenseSpring : IRMHLicense
    {
        /// <summary>
        /// Retrieves the current license object, performing validation if necessary.
        /// Automatically handles floating license timeout scenarios.
        /// </summary>
        /// <returns>License object if successful, null if license manager is not initialized or license is invalid</returns>
        ILicense? GetLicense();

        /// <summary>
        /// Retrieves the current local license object without performing online validation.
        /// Use this method when you need quick access to license data without triggering server communication.
        /// </summary>
        /// <returns>Local license object if successful, null if license manager is not initialized or no license is available</returns>
        ILicense? GetLocalLicense();

        /// <summary>
        /// Returns the configuration built at initialization, or null if that step failed before
        /// building it.
        /// </summary>
        LicenseSpring.Configuration GetConfiguration();

        /// <summary>
        /// Returns null unless the license manager has been initialized.
        /// </summary>
        ILicenseManager? GetLicenseManager();        
    }

}
