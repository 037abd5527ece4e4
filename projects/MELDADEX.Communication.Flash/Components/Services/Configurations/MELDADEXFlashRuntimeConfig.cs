/*
 * Tuning values for a Flash service's timers, handshake and job retries, retention limits and
 * batch sizes. Each property carries a default that stays in force when the JSON omits it. No
 * range is checked here, so zero or negative values pass through unchanged to whatever code reads
 * them.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashRuntimeConfig : MELDADEXComponentConfig
{
    [JsonProperty]
    public int OverseaHandshakeRetryCount { get; set; } = 3;

    [JsonProperty]
    public int OverseaHandshakeRetryInterval { get; set; } = 600;

    [JsonProperty]
    public int UpdateStatusInterval { get; set; } = 60;

    [JsonProperty]
    public int ServiceMonitorInterval { get; set; } = 60;

    [JsonProperty]
    public int ServiceSeenTimeout { get; set; } = 600;

    [JsonProperty]
    public int RetryFirstTimeHandshakeInterval { get; set; } = 10;

    [JsonProperty]
    public int RetryFirstTimeHandshakeCount { get; set; } = 10;

    [JsonProperty]
    public int FailJobRetryCount { get; set; } = 3;

    [JsonProperty]
    public int FailJobRetryInterval { get; set; } = 500;

    [JsonProperty]
    public int FailJobLimitDays { get; set; } = 7;

    [JsonProperty]
    public int EventLimitDays { get; set; } = 7;

    [JsonProperty]
    public int DelayBetweenBoProcessed { get; set; } = 20;

    [JsonProperty]
    public int OutputGatewayBatchSize { get; set; } = 50;

    [JsonProperty]
    public int BoProcessorBatchSize { get; set; } = 50;

}
