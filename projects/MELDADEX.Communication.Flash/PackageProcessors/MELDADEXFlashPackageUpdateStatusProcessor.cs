/*
 * Applies status updates from sub-services as soon as they arrive, without queueing. The reported
 * state and description go to the sending service's status entry in the flash context.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageUpdateStatusProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.UpdateStatus;
	public override bool ShouldEnqueuePackage => false;

	protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
	{
		var statusPackage = package.DeserializePackage<RMHDTOUpdateStatusPackage>();
		// A package that fails to deserialize is ignored but is still answered with Ok.
		if (statusPackage != null)
			GotUpdateStatus(statusPackage);
		return Task.FromResult(ServiceResults.Ok(package));
	}

	protected virtual void GotUpdateStatus(RMHDTOUpdateStatusPackage package)
	{
		// Updates only senders already listed in SubServiceStatuses; unknown senders are ignored
		// rather than added.
		if (FlashContext.SubServiceStatuses.ContainsKey(package.FromService))
			FlashContext.SubServiceStatuses[package.FromService].UpdateStatus(package.State, package.Description);
	}
}
