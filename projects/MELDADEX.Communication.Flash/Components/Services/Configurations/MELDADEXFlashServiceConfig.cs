/*
 * Base configuration for every Flash service type, adding connection strings, destination, runtime
 * tuning and store key to the RPC service base. Under opt-in serialization only ServiceType is
 * written from here; subclasses redeclare the others with JsonProperty when they should be stored.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashServiceConfig : RMHRPCServiceConfig
{
    public virtual string? MainDatabaseConnectionString { get; set; }

    public virtual string? MainVaultConnectionString { get; set; }

    /// <summary>
    /// Current destination.
    /// </summary>
    public virtual Destination CurrentDestination { get; set; }

    public virtual MELDADEXFlashRuntimeConfig RuntimeConfig { get; set; }

    [JsonProperty]
    public virtual MELDADEXFlashServiceType ServiceType { get; }

    public virtual string? StoreKey { get; set; }


}
