/*
 * Abstract license type joining the shared license base with IRMHCLicense, adding no members.
 */
using MELDADEX.Framework.Structural;

namespace MELDADEX.Central.Communication.Components;

public abstract class MELDEZOLicense : MELDADEXLicenseSpringBase, IRMHCLicense
{
}
