/*
 * Processes queued new-item notifications. Each package is deserialized and passed to an
 * overridable hook once for each count in its Multiple field.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageNotifyNewBoProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.NotifyNewBO;

	protected override void OnProcessPackage(IRMHDataTransferObject package)
	{
		// Calls the hook Multiple times and leaves Multiple at zero. For example, a Multiple of 3
		// gives three calls, while zero or a negative value gives none.
		while (package.Multiple > 0)
		{
			OnProcessNotifyNewBO(package);
			package.Multiple--;
		}
	}

	protected virtual void OnProcessNotifyNewBO(IRMHDataTransferObject dto)
	{
		var requestNewBOPackage = dto.DeserializePackage<RMHDTONotifyBOPackage>();
		// A null deserialization result skips only the current pass; the loop keeps counting down.
		if (requestNewBOPackage == null)
			return;

		OnProcessNotifyNewBO(requestNewBOPackage);
	}

	protected virtual void OnProcessNotifyNewBO(RMHDTONotifyBOPackage package)
	{
	}
}
