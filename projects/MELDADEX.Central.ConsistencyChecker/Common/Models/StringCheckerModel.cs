/*
 * Check request whose ID list holds strings; it adds no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
public class StringCheckerModel : CheckerModel<string>
{
    
}
