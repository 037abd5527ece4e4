/*
 * Generic base argument for Flash services, in which TConfig must derive from the Flash service
 * config; on top of the framework service argument it supplies the hub proxy, the hub
 * configuration and the Flash context.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a flash service.
/// </summary>
public class MELDADEXFlashServiceInitArgument<TConfig> : MELDADEXServiceInitArgument<TConfig> where TConfig : MELDADEXFlashServiceConfig
{
    public IRMHFlashHubProxy HubProxy { get; set; }
    public MELDADEXFlashHubConfig HubConfig { get; set; }
    public IRMHFlashContext FlashContext { get; set; }
}
