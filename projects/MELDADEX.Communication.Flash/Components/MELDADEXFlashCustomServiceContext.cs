using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System.Collections.Generic;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Context of MELDADEXFlashService
/// </summary>
public class MELDADEXFlashCustomServiceContext : MELDADEXFlashServiceContext
{
    /// <summary>
    /// Gets or sets the Command extensions.
    /// </summary>
    public Dictionary<string, IRMHFlashCommandExtension> CommandExtensions { get; set; } = new Dictionary<string, IRMHFlashCommandExtension>();
    /// <summary>
    /// Gets or sets the Command extension mapper.
    /// </summary>
    public Dictionary<string, string> CommandExtensionMapper { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets or sets the Background extensions.
    /// </summary>
    public Dictionary<string, IRMHFlashBackgroundExtension> BackgroundExtensions { get; set; } = new Dictionary<string, IRMHFlashBackgroundExtension>();
}
