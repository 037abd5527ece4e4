/*
 * Sets the contract for an extension that declares the command names it handles through
 * CommandNames and receives BusinessCommand objects in Execute. It has the same pair of status
 * feedback callbacks as the background extension.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Models;
using System.Collections.Generic;

namespace MELDADEX.Communication.Flash.Components.Services.Extensions
{
	public interface IRMHFlashCommandExtension : IRMHFlashExtension
	{
		IEnumerable<string> CommandNames { get; }

		void Execute(BusinessCommand command);
		void FeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package);
		void FeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package);
	}
}
