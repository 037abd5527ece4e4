using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Managers
{
    /// <summary>
    /// Vault manager for any vault service.
    /// </summary>
    public class MELDADEXVaultManager<T, TArgs> : MELDADEXManagerBase<string, T, TArgs>, IRMHVaultManager<T, TArgs>
        where T : IRMHVault
        where TArgs : MELDADEXVaultManagerInitArgument
    {

    }
}
