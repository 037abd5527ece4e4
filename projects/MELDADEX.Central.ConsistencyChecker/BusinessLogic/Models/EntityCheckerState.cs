/*
 * Names a check's stages, from finding missing records to finished syncing.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public enum EntityCheckerState
    {
        CheckMissing,
        CheckMissingFail, 
        CheckMissingComplete,
        Synching,
        SyncComplete
    }
}
