/*
 * Memory cache manager over the untyped cache and the default init argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHMemoryCacheManager : IRMHMemoryCacheManager<IRMHMemoryCache, MELDADEXMemoryCacheManagerInitArgument>
    {
    }
}
