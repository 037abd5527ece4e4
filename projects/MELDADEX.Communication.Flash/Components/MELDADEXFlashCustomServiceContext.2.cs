/*
 * Holds the registries that LoadMef fills and the package processors read. Command and background
 * extensions are keyed by their Name, and a separate map gives, for each command name, the name of
 * the command extension that handles it.
 */
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;

namespace MELDADEX.Communication.Flash.Components
{
  public class MELDADEXFlashCustomServiceContext : MELDADEXFlashServiceContext
  {
    public Dictionary<string, IRMHFlashCommandExtension> CommandExtensions { get; set; } = new Dictionary<string, IRMHFlashCommandExtension>();
    public Dictionary<string, string> CommandExtensionMapper { get; set; } = new Dictionary<string, string>();
    public Dictionary<string, IRMHFlashBackgroundExtension> BackgroundExtensions { get; set; } = new Dictionary<string, IRMHFlashBackgroundExtension>();

  }
}
