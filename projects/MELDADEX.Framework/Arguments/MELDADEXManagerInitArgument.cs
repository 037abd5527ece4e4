/*
 * Base init argument for managers; the cache manager and vault manager arguments derive from it.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXManagerInitArgument : MELDADEXInitArgument
    {
    }
}
