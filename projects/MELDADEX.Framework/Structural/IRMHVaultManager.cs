/*
 * Registry of vaults keyed by name.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHVaultManager<T, TArgs> : IRMHManager<string, T, TArgs>
        where T : IRMHVault
        where TArgs : MELDADEXVaultManagerInitArgument
    {
    }
}
