/*
 * Init argument for license components, carrying only the logger.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXLicenseInitArgument : MELDADEXInitArgument
    {
    }
}
