/*
 * Routes group-status feedback that has been taken from the service queue. A package addressed to
 * this service is logged, and a package for another service is forwarded through that service's
 * proxy. A package that fails to deserialize, or whose target has no proxy, is dropped.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageFeedbackBoGroupStatusProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.FeedbackBoGroupStatus;

	protected override void OnProcessPackage(IRMHDataTransferObject package)
	{
		OnProcessFeedbackBoGroupStatus(package);
	}

	protected virtual void OnProcessFeedbackBoGroupStatus(IRMHDataTransferObject dto)
	{
		var feedbackBoGroupStatusPackage = dto.DeserializePackage<RMHDTOFeedbackBoGroupStatusPackage>();
		if (feedbackBoGroupStatusPackage == null)
			return;

		// Local delivery ends here, so only packages for other target IDs reach the proxy lookup.
		if (feedbackBoGroupStatusPackage.ToService == Service.ServiceID)
		{
			OnProcessFeedbackBoGroupStatus(feedbackBoGroupStatusPackage);
			return;
		}
		
		// When no proxy is registered for the target service, nothing is sent and nothing is
		// reported.
		if(ServiceContext.Proxies.ContainsKey(feedbackBoGroupStatusPackage.ToService))
			ServiceContext.Proxies[feedbackBoGroupStatusPackage.ToService].Send(feedbackBoGroupStatusPackage);
	}

	/// <summary>
	/// Handles packages addressed to this service; by default it records them as a group event
	/// through the logger.
	/// </summary>
	protected virtual void OnProcessFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
	{
		Logger.WriteBoGroupEvent(package);
	}
}
