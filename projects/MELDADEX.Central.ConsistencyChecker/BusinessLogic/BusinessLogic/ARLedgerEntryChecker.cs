/*
 * Sets up the SyncGuid-based checker for AR_LedgerEntry. It supplies the rule file path and a
 * query whose {0} slot takes a list of SyncGuid values.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class ARLedgerEntryChecker : SyncGuidEntityChecker
    {
        protected override string TableName => "AR_LedgerEntry";

        protected override string Query => "SELECT * FROM [AR_LedgerEntry] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";

        protected override string RuleFile => @"RuleFiles\AR_LedgerEntry.xml";

    }
}
