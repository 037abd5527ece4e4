/*
 * Data model that also carries a database timestamp and reports whether it may be cached.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Structural.Data;

namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHCacheableModel : IRMHDataModel
    {
        ulong DBTimeStamp { get; set; }
        bool CanCache { get; }
    }
}
