/*
 * Sets the memory-cache manager contract, which adds GetEventCache returning an IRMHMemoryCache.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Managers
{
	public interface IRMHFlashMemoryCacheManager : IRMHMemoryCacheManager<IRMHMemoryCache, MELDADEXFlashMemoryCacheManagerInitArgument>
	{
		IRMHMemoryCache GetEventCache();
	}
}
