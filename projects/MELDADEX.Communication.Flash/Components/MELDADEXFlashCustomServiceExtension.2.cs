/*
 * A built-in command extension with a fixed name and GUID, which LoadMef maps to the
 * UpdateBOGroupStatus command. Its initialization runs the base setup first. It then builds a
 * feedback BO group command from the config, logger, contexts and hub proxy in its own init
 * argument and registers that command.
 */
using System;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Commands;

namespace MELDADEX.Communication.Flash.Components
{
  public class MELDADEXFlashCustomServiceExtension : MELDADEXFlashCommandExtensionBase
  {
    public override string Name => "MELDADEX Flash Custom Service Extension";
    public override Guid   ExtensionGuid { get; } = new Guid("{5F0C68EB-095B-4D85-ABE2-7930650BE6B0}");

    protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
    {
      base.OnInitialize(argument);

      var feedbackBoCommand = new MELDADEXFeedbackBOGroupCommand();
      feedbackBoCommand.Initialize(new MELDADEXFeedbackBOGroupCommandInitArgument()
                                   {
                                     Config         = InitArgument.Config,
                                     Logger         = InitArgument.Logger,
                                     FlashContext   = InitArgument.FlashContext,
                                     ServiceContext = InitArgument.ServiceContext,
                                     HubProxy       = InitArgument.HubProxy,
                                   });
      RegisterCommand(feedbackBoCommand);
    }
  }
}
