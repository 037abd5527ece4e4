/*
 * A framework logger that also exposes a settable memory cache for Flash events.
 */
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashLogger : IRMHLogger
{
    IRMHMemoryCache FlashEventCache { get; set; }
}
