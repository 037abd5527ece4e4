/*
 * Serves as the fallback for package types that have no processor of their own. It queues a
 * package only while the service is Ready and otherwise answers with an internal server error.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageDefaultProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXDataTransferObjectPackageType.All;
	/// <summary>
	/// Turning off the base enqueue keeps the package from being queued twice, because OnReceived
	/// repeats the readiness check and the enqueue itself.
	/// </summary>
	public override bool ShouldEnqueuePackage => false;

	protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
	{
		if (ServiceContext.State != MELDADEXFlashServiceState.Ready)
			return Task.FromResult(
				ServiceResults.InternalServerError(package, $"Service is not ready."));
		
		ServiceContext.PackageQueue.Enqueue(package);

		// Returns the base reply, a plain Ok that does not carry the package.
		return base.OnReceived(package);
	}
}
