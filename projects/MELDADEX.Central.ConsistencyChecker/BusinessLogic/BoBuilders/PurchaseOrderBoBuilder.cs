/*
 * Uses the int-ID batch building as is, with no changes.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class PurchaseOrderBoBuilder : NumberBoBuilder
    {
    }
}
