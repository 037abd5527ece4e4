/*
 * Carries the LicenseSpring credentials, the license file location and the mutex base name that
 * the licensing base class reads during initialization.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXLicenseSpringInitArgument : MELDADEXLicenseInitArgument
    {
        public string ApiKey { get; set; }

        public string SharedKey { get; set; }

        public string ProductCode { get; set; }

        public string LicenseFilePath { get; set; }

        public string MutexName { get; set; }
    }
}
