/*
 * Configuration for an output gateway: a fixed OutputGateway ServiceType and the destinations it
 * sends to, keyed by each entry's Destination and empty by default.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Generic;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashOutputGatewayConfig : MELDADEXFlashGatewayConfig
{
    [JsonProperty]
    public override MELDADEXFlashServiceType ServiceType => MELDADEXFlashServiceType.OutputGateway;

    [JsonProperty]
    public KeyList<Destination, MELDADEXFlashDestinationConfig> Destinations { get; set; } = new();
}
