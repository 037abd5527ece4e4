/*
 * Handles config-update packages as soon as they arrive, without queueing them. The reply is Ok
 * with the package when ConfigUpdate returns true, and an internal server error otherwise.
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

public class MELDADEXFlashPackageConfigUpdatedProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.ConfigUpdated;
	/// <summary>
	/// With this false, the base Received skips both the readiness check and the queue, so this
	/// package is answered even when the service is not Ready.
	/// </summary>
	public override bool ShouldEnqueuePackage => false;

	protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
	{
		// The deserialized result goes to ConfigUpdate without a null check.
		var updateConfig = ConfigUpdate(package.DeserializePackage<RMHDTOUpdateConfigPackage>());
		if (updateConfig)
			return Task.FromResult(ServiceResults.Ok(package));

		return Task.FromResult(
			ServiceResults.InternalServerError(package, "Update config failed."));
	}

	protected virtual bool ConfigUpdate(RMHDTOUpdateConfigPackage package)
	{
		// The default reports success for every update, so the reply is always Ok unless a
		// subclass overrides this.
		return true;
	}
}
