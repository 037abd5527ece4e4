/*
 * Configuration for an input gateway; it only fixes the serialized ServiceType to InputGateway.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Enums;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashInputGatewayConfig : MELDADEXFlashGatewayConfig
{
    [JsonProperty]
    public override MELDADEXFlashServiceType ServiceType => MELDADEXFlashServiceType.InputGateway;
}
