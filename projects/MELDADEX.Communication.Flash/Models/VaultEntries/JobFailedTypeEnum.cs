/*
 * Lists the categories of job failure; BrokenJob is the zero default.
 */
namespace MELDADEX.Communication.Flash.Models.VaultEntries
{
	public enum JobFailedTypeEnum
	{
		BrokenJob,
		InternalError,
	}
}
