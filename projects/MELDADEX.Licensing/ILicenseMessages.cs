/*
 * The texts the licence engine shows or reports; the store assistant supplies them from its
 * localized resources.
 */
using System;

namespace MELDADEX.Licensing
{
    public interface ILicenseMessages
    {
        string CannotStartOfflineGraceNotInitialized { get; }
        string CannotStartOfflineGraceExpired { get; }
        string CannotRestoreInternetAfterGrace { get; }
        string LicenseMessageTitle { get; }
        string ExceededMaxSimultaneousUser { get; }

        /// <summary>
        /// The status shown while the grace period runs, with the time left.
        /// </summary>
        string FormatCannotRestoreInternetInGrace(TimeSpan remaining);

        string FormatGracePeriodStartedPopup(string timeDisplay);
    }
}
