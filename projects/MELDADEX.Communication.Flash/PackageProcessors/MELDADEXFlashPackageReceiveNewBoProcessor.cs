/*
 * Processes new-item receipts. On arrival the package is accepted and queued as the base does.
 * When processed, it is deserialized and handed to an empty overridable hook once for each count
 * in Multiple.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageReceiveNewBoProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.ReceiveNewBO;

	protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
	{
		// Adds nothing to the base reply, which is an Ok without the package.
		return base.OnReceived(package);
	}

	protected override void OnProcessPackage(IRMHDataTransferObject package)
	{
		// Counts Multiple down to zero. For example, 2 gives two hook calls, and zero or less
		// gives none.
		while (package.Multiple > 0)
		{
			OnProcessReceiveNewBO(package);
			package.Multiple--;
		}
	}

	protected virtual void OnProcessReceiveNewBO(IRMHDataTransferObject dto)
	{
		var receiveNewBOPackage = dto.DeserializePackage<RMHDTOReceiveNewBOPackage>();
		// A null result skips this pass without ending the loop.
		if (receiveNewBOPackage == null)
			return;

		OnProcessReceiveNewBO(receiveNewBOPackage);
	}

	protected virtual void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package)
	{
		
	}
}
