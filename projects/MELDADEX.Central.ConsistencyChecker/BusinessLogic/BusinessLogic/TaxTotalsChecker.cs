/*
 * Checks TaxTotals rows by SyncGuid. The Guid-based base class compares the local Guids in the
 * date range with head office, and Query pulls the full rows for the Guids found missing so they
 * can be uploaded.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TaxTotalsChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\TaxTotals.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [TaxTotals] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "TaxTotals";
            }
        }
    }
}
