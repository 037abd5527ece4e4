/*
 * Service start modes. The values begin at 2, so the default value 0 matches none of them.
 */
namespace MELDADEX.Framework.Enums
{
    public enum MELDADEXServiceStartMode
    {
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }
}
