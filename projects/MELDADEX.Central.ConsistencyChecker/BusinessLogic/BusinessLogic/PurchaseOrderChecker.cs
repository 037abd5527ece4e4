/*
 * Checks PurchaseOrder rows by SyncGuid. The Guid-based base class sends the local Guids in the
 * date range for comparison, and Query loads the rows for the Guids that come back so they can be
 * rebuilt and resent.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class PurchaseOrderChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\PurchaseOrder.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [PurchaseOrder] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "PurchaseOrder";
            }
        }
    }
}
