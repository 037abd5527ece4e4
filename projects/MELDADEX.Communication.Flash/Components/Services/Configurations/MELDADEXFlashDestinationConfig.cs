/*
 * Configuration for one target of an output gateway: a Destination, an optional URL and the
 * service id there. GetKey returns Destination, so a KeyList of these entries is keyed by it.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Structural.Models;
using System;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashDestinationConfig : MELDADEXComponentConfig, ISupportKeyList<Destination>   
{
    [JsonProperty]
    public Destination Destination { get; set; }

    [JsonProperty]
    public string? DestinationUrl { get; set; }

    [JsonProperty]
    public Guid DestinationServiceId { get; set; }

    public Destination GetKey() => Destination;
}
