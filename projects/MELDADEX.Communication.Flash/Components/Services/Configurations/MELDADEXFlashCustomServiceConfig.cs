/*
 * Configuration for a custom service: a fixed CustomService ServiceType plus an optional free-form
 * ExtData string, both written under opt-in JSON.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Enums;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashCustomServiceConfig : MELDADEXFlashServiceConfig
{
    [JsonProperty]
    public string? ExtData { get; set; }

    [JsonProperty]
    public override MELDADEXFlashServiceType ServiceType => MELDADEXFlashServiceType.CustomService;
}
