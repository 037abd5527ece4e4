/*
 * Adds a display name, description, enablement flag, an editing view and a Save step to the base
 * extension contract.
 */
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Communication.Flash.Components.Services.Extensions
{
	public interface IRMHFlashAssistantExtension : IRMHFlashExtension
	{
		string DisplayName { get; }

		string Description { get; }

		bool EnableWhileServiceRunning { get; }
		IView GetView();

		void Save();
	}
}
