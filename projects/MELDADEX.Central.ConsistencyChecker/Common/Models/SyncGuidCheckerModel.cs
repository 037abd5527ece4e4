/*
 * Check request whose ID list holds Guid values; it adds no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class SyncGuidCheckerModel : CheckerModel<Guid>
{
    
}
