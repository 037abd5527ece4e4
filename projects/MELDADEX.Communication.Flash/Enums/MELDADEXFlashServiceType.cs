/*
 * Lists the kinds of service; Hub, being unnumbered and first, is the zero default.
 */
namespace MELDADEX.Communication.Flash.Enums
{
	public enum MELDADEXFlashServiceType
	{
		Hub,
		InputGateway,
		OutputGateway,
		BoProcessor,
		CustomService,
		Unknown,
	}
}
