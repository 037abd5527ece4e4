/*
 * Check request with int IDs that also carries a from–to range of transaction numbers.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class TransactionEntityCheckerModel : CheckerModel<int>
{
    public int FromTransactionNumber { get; set; }
    public int ToTransactionNumber { get; set; }
}
