/*
 * Holds the package type code used for notify packages, fixed at 1.
 */
namespace MELDADEX.Framework.Enums
{

    public static class RMHDTOPackageType
    {
        public static int NotifyPackageType { get; } = 1;
    }
}
