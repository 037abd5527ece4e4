/*
 * Sets up the SyncGuid-based checker for AR_Transaction. It supplies the rule file path and a
 * query whose {0} slot takes a list of SyncGuid values.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class ArChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile => @"RuleFiles\AR_Transaction.xml";

        protected override string Query => "SELECT * FROM [AR_Transaction] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";

        protected override string TableName => "AR_Transaction";
    }
}
