/*
 * Vault configuration that hides the base Destination and GetKey with its own; redeclaring
 * ISupportKeyList maps the interface to this GetKey, so KeyList uses the new Destination.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashVaultConfig : MELDADEXVaultConfig, ISupportKeyList<Destination>
{
    [JsonProperty]
    public new Destination Destination { get; set; }

    public new Destination GetKey() => Destination;
}
