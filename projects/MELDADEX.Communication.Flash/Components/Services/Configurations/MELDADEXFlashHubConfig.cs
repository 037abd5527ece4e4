/*
 * Describes a hub and the services it hosts: its input and output gateways, business-object
 * processors, one custom service and a vault per destination. Because serialization is opt-in,
 * base properties are redeclared here only to attach JsonProperty so they reach the JSON file; the
 * database connection string and store key also pass through EncryptedStoreKeyJsonConverter. The
 * generic subclass adds a typed AdditionalSettings block.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Structural.Models;
using System.Collections.Generic;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashHubConfig<TAdditional> : MELDADEXFlashHubConfig where TAdditional : IRMHFlashAdditionalSetting
{
    [JsonProperty]
    public virtual TAdditional AdditionalSettings { get; set; }
}

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashHubConfig : MELDADEXFlashServiceConfig
{
    [JsonConverter(typeof(EncryptedStoreKeyJsonConverter))]
    [JsonProperty]
    public override string MainDatabaseConnectionString { get => base.MainDatabaseConnectionString; set => base.MainDatabaseConnectionString = value; }


    [JsonProperty]
    public override string MainVaultConnectionString { get => base.MainVaultConnectionString; set => base.MainVaultConnectionString = value; }

    [JsonProperty]
    public Destination Destination { get; set; }

    /// <summary>
    /// Collections start empty rather than null, so callers can enumerate them after loading JSON
    /// that omits them.
    /// </summary>
    [JsonProperty]
    public List<MELDADEXFlashInputGatewayConfig> InputGateways { get; set; } = new();

    [JsonProperty]
    public List<MELDADEXFlashOutputGatewayConfig> OutputGateways { get; set; } = new();

    [JsonProperty]
    public List<MELDADEXFlashBOProcessorConfig> BoProcessors { get; set; } = new();

    [JsonProperty]
    public MELDADEXFlashCustomServiceConfig CustomService { get; set; } = new();

    [JsonProperty]
    public override MELDADEXFlashServiceType ServiceType => MELDADEXFlashServiceType.Hub;

    /// <summary>
    /// Keyed by each vault config's Destination through its GetKey.
    /// </summary>
    [JsonProperty]
    public KeyList<Destination, MELDADEXFlashVaultConfig> Vaults { get; set; } = new();

    [JsonProperty]
    public override string? PfxPath
    {
        get => base.PfxPath; set => base.PfxPath = value;
    }
    [JsonProperty]
    public override string? PrivateKey
    {
        get => base.PrivateKey; set => base.PrivateKey = value;
    }
    [JsonConverter(typeof(EncryptedStoreKeyJsonConverter))]
    [JsonProperty]
    public override string? StoreKey
    {
        get => base.StoreKey; set => base.StoreKey = value;
    }

    /// <summary>
    /// Include makes RuntimeConfig written even when it holds its default value, null.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public override MELDADEXFlashRuntimeConfig RuntimeConfig { get => base.RuntimeConfig; set => base.RuntimeConfig = value; }
}
