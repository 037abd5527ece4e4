/*
 * Built-in command extension that LoadMef always adds next to the exported ones. On initialization
 * it creates a group status feedback command and passes it the configuration, contexts, hub proxy
 * and logger from this extension's own init argument. It then registers the command, so business
 * commands named UpdateBOGroupStatus reach it through the mapping LoadMef sets.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Commands;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// MELDADEX Flash Custom Service Extension
/// </summary>
public class MELDADEXFlashCustomServiceExtension : MELDADEXFlashCommandExtensionBase
{
    /// <summary>
    /// Gets extension's name.
    /// </summary>
    public override string Name => "MELDADEX Flash Custom Service Extension";
    /// <summary>
    /// Gets extension's guid.
    /// </summary>
    public override Guid ExtensionGuid { get; } = new Guid("{5F0C68EB-095B-4D85-ABE2-7930650BE6B0}");

    /// <summary>
    /// Initializes the specified argument.
    /// </summary>
    /// <param name="argument">The argument.</param>
    protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
    {
        base.OnInitialize(argument);
        var command = new MELDADEXFeedbackBOGroupCommand();
        // These values are read from InitArgument after the base initialization, so the command
        // shares the service context that holds the extension dictionaries.
        command.Initialize(new MELDADEXFeedbackBOGroupCommandInitArgument()
        {
            Config = InitArgument.Config,
            FlashContext = InitArgument.FlashContext,
            ServiceContext = InitArgument.ServiceContext,
            HubProxy = InitArgument.HubProxy,
            Logger = InitArgument.Logger
        });
        RegisterCommand(command);
    }
}
