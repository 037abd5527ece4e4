/*
 * Sets up the SyncGuid-based checker for AR_LedgerEntryDetail. It supplies the rule file path and
 * a query whose {0} slot takes a list of SyncGuid values.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class ARLedgerEntryDetailChecker : SyncGuidEntityChecker
    {
        protected override string TableName => "AR_LedgerEntryDetail";

        protected override string Query => "SELECT * FROM [AR_LedgerEntryDetail] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";

        protected override string RuleFile => @"RuleFiles\AR_LedgerEntryDetail.xml";
    }
}
