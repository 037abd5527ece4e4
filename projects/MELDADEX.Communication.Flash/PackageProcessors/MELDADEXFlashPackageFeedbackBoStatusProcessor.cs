/*
 * Routes item-status feedback after it has been dequeued. A package addressed to this service goes
 * to an overridable hook, a package for another service is forwarded through the matching proxy,
 * and anything else is dropped.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashPackageFeedbackBoStatusProcessor : MELDADEXFlashPackageProcessor
{
	public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXFlashDTOPackageType.FeedbackBoStatus;

	protected override void OnProcessPackage(IRMHDataTransferObject package)
	{
		OnProcessFeedbackBoStatus(package);
	}

	protected virtual void OnProcessFeedbackBoStatus(IRMHDataTransferObject dto)
	{
		var feedbackBoStatusPackage = dto.DeserializePackage<RMHDTOFeedbackBoStatusPackage>();
		if (feedbackBoStatusPackage == null)
			return;

		// Handling stops here for this service's own packages, so they are never also forwarded.
		if (feedbackBoStatusPackage.ToService == Service.ServiceID)
		{
			OnProcessFeedbackBoStatus(feedbackBoStatusPackage);
			return;
		}
		
		// A target with no registered proxy drops the package silently.
		if(ServiceContext.Proxies.ContainsKey(feedbackBoStatusPackage.ToService))
			ServiceContext.Proxies[feedbackBoStatusPackage.ToService].Send(feedbackBoStatusPackage);
	}

	/// <summary>
	/// Empty hook for packages addressed to this service; nothing happens unless a subclass
	/// overrides it.
	/// </summary>
	protected virtual void OnProcessFeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package)
	{
	}
}
