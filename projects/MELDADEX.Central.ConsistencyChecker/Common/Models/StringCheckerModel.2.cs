/*
 * Check model with string ids, adding nothing to the generic base.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class StringCheckerModel : CheckerModel<string>
{

}
