/*
 * Adds a certificate path and a key, but under opt-in serialization and without JsonProperty
 * neither one is read from or written to JSON.
 */
using Newtonsoft.Json;

namespace MELDADEX.Framework.Structural.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RMHRPCServiceConfig : MELDADEXServiceConfig
    {
        public virtual string PfxPath { get; set; }
        public virtual string PrivateKey { get; set; }
    }
}
