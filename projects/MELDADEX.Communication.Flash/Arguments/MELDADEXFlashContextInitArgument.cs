/*
 * Gives a Flash context its hub configuration plus the vault and memory cache managers it works
 * through.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Managers;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashContextInitArgument : MELDADEXFlashComponentInitArgument
{
    public MELDADEXFlashHubConfig HubConfig { get; set; }
    /// <summary>
    /// Same manager type that IRMHFlashContext exposes as VaultManager.
    /// </summary>
    public IRMHFlashVaultManager VaultManager { get; set; }
    public IRMHFlashMemoryCacheManager CacheManager { get; set; }
}
