/*
 * Configures the service proxy manager with the hub configuration and the identity of the service
 * it acts from, given as a Guid and a name.
 */
using System;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for <see cref="IRMHFlashServiceProxyManager"/> initialization.
/// </summary>
public class MELDADEXFlashServiceProxyManagerInitArgument: MELDADEXManagerInitArgument
{
    public MELDADEXFlashHubConfig HubConfig { get; set; }
    public Guid FromService { get; set; }
    public string ServiceName { get; set; }
}
