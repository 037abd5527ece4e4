/*
 * Lists the service lifecycle states with explicit numeric values.
 */
namespace MELDADEX.Communication.Flash.Enums
{
	public enum MELDADEXFlashServiceState
	{
		/// <summary>
		/// Listed first but valued 5, so default(MELDADEXFlashServiceState) is Stopped, not
		/// StopPending.
		/// </summary>
		StopPending = 5,
		Stopped = 0,
		Starting = 1,
		PendingForHandshake = 2,
		WaitingForSubServices = 3,
		Ready = 4,
	}
}
