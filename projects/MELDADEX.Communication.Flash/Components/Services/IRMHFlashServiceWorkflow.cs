/*
 * Two lifecycle hooks, one for after start and one for while stopping.
 */
using MELDADEX.Communication.Flash.Arguments;

namespace MELDADEX.Communication.Flash.Components.Services
{
	public interface IRMHFlashServiceWorkflow
	{
		void ServiceStarted();

		void ServiceStopping();
	}
}
