/*
 * Memory cache initialized with a memory cache init argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHMemoryCache<TArgs> : IRMHMemoryCache, IRMHInitializableComponent<TArgs> where TArgs : MELDADEXMemoryCacheInitArgument
    {
    }
}
