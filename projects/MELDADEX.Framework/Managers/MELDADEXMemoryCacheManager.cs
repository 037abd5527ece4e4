/*
 * Keeps one memory cache per name: a known name gets back the instance already registered, and any
 * other name gets a new cache that is initialized and then registered.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Managers
{
    public class MELDADEXMemoryCacheManager : MELDADEXMemoryCacheManager<MELDADEXMemoryCacheManagerInitArgument>, IRMHMemoryCacheManager
    {
    }

    public class MELDADEXMemoryCacheManager<TArgs> : MELDADEXManagerBase<string, IRMHMemoryCache, TArgs>, IRMHMemoryCacheManager<IRMHMemoryCache, TArgs> where TArgs : MELDADEXMemoryCacheManagerInitArgument
    {
        public IRMHMemoryCache CreateOrOpen(string name, bool isReadOnly)
        {
            return CreateOrOpen(new MELDADEXMemoryCacheInitArgument { Name = name, IsReadOnly = isReadOnly });
        }

        public IRMHMemoryCache CreateOrOpen(MELDADEXMemoryCacheInitArgument initArgument)
        {
            return OnCreateOrOpen(initArgument);
        }

        protected virtual IRMHMemoryCache OnCreateOrOpen(MELDADEXMemoryCacheInitArgument initArgument)
        {
            // A later call with the same name gets the existing cache, even if its IsReadOnly or
            // size settings differ.
            if (this.Contains(initArgument.Name))
            {
                return Get(initArgument.Name);
            }

            // The cache must be initialized before it is registered, because initializing opens or
            // creates its mapped memory.
            var page = new MELDADEXMemoryCache();
            page.Initialize(initArgument);

            Register(initArgument.Name, page);
            return page;
        }
    }
}
