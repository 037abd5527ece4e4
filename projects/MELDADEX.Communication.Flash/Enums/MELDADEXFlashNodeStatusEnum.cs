/*
 * Gives a node's connection status; Unknown is the zero default.
 */
namespace MELDADEX.Communication.Flash.Enums
{
	public enum MELDADEXFlashNodeStatusEnum
	{
		Unknown,
		Connected,
		Disconnected
	}
}
