/*
 * Configuration for a business-object processor service; it adds only a fixed, serialized
 * ServiceType of BoProcessor.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Enums;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashBOProcessorConfig : MELDADEXFlashServiceConfig
{
    [JsonProperty]
    public override MELDADEXFlashServiceType ServiceType => MELDADEXFlashServiceType.BoProcessor;
}
