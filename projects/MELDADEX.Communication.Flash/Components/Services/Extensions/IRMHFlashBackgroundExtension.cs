/*
 * Sets the contract for an extension whose work runs through Execute. It also exposes a
 * ProcessInterval value, a custom-config flag and two callbacks that receive status feedback
 * packages.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Models.DTOPackages;

namespace MELDADEX.Communication.Flash.Components.Services.Extensions
{
	public interface IRMHFlashBackgroundExtension : IRMHFlashExtension
	{
		void Execute();

		void FeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package);
		void FeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package);

		int ProcessInterval { get; }

		bool UseCustomConfig { get; }
	}
}
