/*
 * Checks ItemValueLog rows by SyncGuid. The Guid-based base class reads the local Guids in the
 * date range, the server returns those head office lacks, and Query loads the full rows for those
 * Guids to resend.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class ItemValueLogChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\ItemValueLog.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [ItemValueLog] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "ItemValueLog";
            }
        }
    }
}
