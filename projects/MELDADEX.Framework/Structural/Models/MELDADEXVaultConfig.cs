/*
 * Serialized vault settings: the inherited ComponentID plus a connection string, both marked for
 * opt-in JSON.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MELDADEXVaultConfig : MELDADEXComponentConfig
    {
        [JsonProperty]
        public string ConnectionString { get; set; }
    }
}
