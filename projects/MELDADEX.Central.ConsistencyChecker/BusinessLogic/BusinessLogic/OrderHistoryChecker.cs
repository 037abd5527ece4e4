/*
 * Checks OrderHistory rows by SyncGuid. The Guid-based base class reads the local Guids in the
 * date range and compares them with head office, and Query loads the rows for the Guids returned
 * so they can be resent.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class OrderHistoryChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\OrderHistory.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [OrderHistory] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "OrderHistory";
            }
        }
    }
}
