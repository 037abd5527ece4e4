/*
 * Vault init argument that adds a password and a location next to the vault config; neither one is
 * part of the serialized config.
 */
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXVaultInitArgument : MELDADEXConfigurableComponentInitArgument<MELDADEXVaultConfig>
    {
        public string Password { get; set; }
        public string Location { get; set; }
    }
}
