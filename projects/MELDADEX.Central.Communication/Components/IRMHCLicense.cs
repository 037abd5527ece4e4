/*
 * The central communication licence contract: the LicenseSpring licence the assistant and the store
 * service register and query.
 */
using MELDADEX.Framework.Structural;

namespace MELDADEX.Central.Communication.Components;

public interface IRMHCLicense : IRMHLicenseSpring
{
}
