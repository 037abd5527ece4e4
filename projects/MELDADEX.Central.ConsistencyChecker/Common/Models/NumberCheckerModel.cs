/*
 * Check request whose ID list holds int values; it adds no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class NumberCheckerModel : CheckerModel<int>
{
    
}
