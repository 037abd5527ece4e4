/*
 * Vault init argument that adds the Flash runtime configuration to the framework's vault argument.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashVaultInitArgument : MELDADEXVaultInitArgument
{
    public MELDADEXFlashRuntimeConfig RuntimeConfig { get; set; }


}
