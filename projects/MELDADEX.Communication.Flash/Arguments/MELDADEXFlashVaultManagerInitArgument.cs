/*
 * Feeds the vault manager a list of vault configurations, a folder, the runtime configuration and
 * an event limit in days.
 */
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashVaultManagerInitArgument : MELDADEXVaultManagerInitArgument
{
    public List<MELDADEXFlashVaultConfig> VaultConfigs { get; set; }
    public string Folder { get; set; }
    public MELDADEXFlashRuntimeConfig RuntimeConfig { get; set; }
    /// <summary>
    /// Defaults to 7, the same default as the event vault argument.
    /// </summary>
    public int EventLimitDays { get; set; } = 7;
}
