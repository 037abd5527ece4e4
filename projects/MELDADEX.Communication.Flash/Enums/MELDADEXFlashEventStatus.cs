/*
 * Lists the statuses of an event across processing, transfer and retry.
 */
namespace MELDADEX.Communication.Flash.Enums
{
	public enum MELDADEXFlashEventStatus
	{
		Processing,
		Processed,
		Failed,
		Downloading,
		Downloaded, 
		Uploading,
		Uploaded,
		UploadFail,
		Retrying
	}
}
