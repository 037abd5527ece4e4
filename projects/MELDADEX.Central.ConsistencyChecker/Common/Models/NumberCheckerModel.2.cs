/*
 * Check model with integer ids, adding nothing to the generic base.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class NumberCheckerModel : CheckerModel<int>
{

}
