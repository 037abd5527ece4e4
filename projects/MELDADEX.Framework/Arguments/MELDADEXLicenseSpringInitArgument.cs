namespace MELDADEX.Framework.Arguments
{
    /// <summary>
    /// Initialization argument for MELDADEXLicenseSpringBase
    /// </summary>
    public class MELDADEXLicenseSpringInitArgument : MELDADEXLicenseInitArgument
    {
        /// <summary>
        /// Gets or sets the LicenseSpring API key
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the LicenseSpring shared key
        /// </summary>
        public string SharedKey { get; set; }

        /// <summary>
        /// Gets or sets the LicenseSpring product code
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets or sets the local license storage path.
        /// </summary>
        public string LicenseFilePath { get; set; }

        /// <summary>
        /// Gets or sets the mutex name used for multi-instance implementations
        /// </summary>
        public string MutexName { get; set; }

        /// <summary>
        /// Gets or sets the grace period
        /// </summary>
        public int GracePeriod { get; set; }
    }
}
