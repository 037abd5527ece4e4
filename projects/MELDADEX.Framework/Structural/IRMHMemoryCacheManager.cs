/*
 * Memory cache manager keyed by cache name. It creates or opens a cache either from a name and a
 * read-only flag or from a full init argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHMemoryCacheManager<T, TArgs> : IRMHManager<string, T, TArgs>
        where T : IRMHMemoryCache
        where TArgs : MELDADEXMemoryCacheManagerInitArgument
    {
        IRMHMemoryCache CreateOrOpen(string name, bool isReadOnly);
        IRMHMemoryCache CreateOrOpen(MELDADEXMemoryCacheInitArgument initArgument);
    }
}
