/*
 * Vault manager contract for IRMHFlashVault items, set up with a
 * MELDADEXFlashVaultManagerInitArgument.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Managers
{
	public interface IRMHFlashVaultManager : IRMHVaultManager<IRMHFlashVault, MELDADEXFlashVaultManagerInitArgument>
	{
	}
}
