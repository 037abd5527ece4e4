/*
 * Bundles what a command processor is initialized with: the hub proxy, the service configuration,
 * and the service and Flash contexts, all plain settable properties that nothing here fills in.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a command processor.
/// </summary>
public class MELDADEXFlashCommandProcessorInitArgument : MELDADEXFlashComponentInitArgument
{
    public IRMHFlashHubProxy HubProxy { get; set; }
    public MELDADEXFlashServiceConfig Config { get; set; }
    public IRMHFlashServiceContext ServiceContext { get; set; }
    public IRMHFlashContext FlashContext { get; set; }
}
