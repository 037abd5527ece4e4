/*
 * Manager init argument for vault managers; it adds no settings.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXVaultManagerInitArgument : MELDADEXManagerInitArgument
    {
    }
}
