/*
 * Manager init argument for memory cache managers; it adds no settings.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXMemoryCacheManagerInitArgument : MELDADEXManagerInitArgument
    {
    }
}
