/*
 * Processes queued new-item requests. Each package is deserialized and handed to an overridable
 * hook once for each count in its Multiple field.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageRequestNewBoProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.RequestNewBO;

	protected override void OnProcessPackage(IRMHDataTransferObject package)
	{
		// Changes the package itself: Multiple ends at zero, so processing the same package again
		// calls nothing.
		while (package.Multiple > 0)
		{
			OnProcessRequestNewBO(package);
			package.Multiple--;
		}
	}

	protected virtual void OnProcessRequestNewBO(IRMHDataTransferObject dto)
	{
		var requestNewBOPackage = dto.DeserializePackage<RMHDTORequestNewBOPackage>();
		if (requestNewBOPackage == null)
			return;

		OnProcessRequestNewBO(requestNewBOPackage);
	}

	/// <summary>
	/// Empty hook; null deserialization results never reach it.
	/// </summary>
	protected virtual void OnProcessRequestNewBO(RMHDTORequestNewBOPackage package)
	{
		
	}
}
