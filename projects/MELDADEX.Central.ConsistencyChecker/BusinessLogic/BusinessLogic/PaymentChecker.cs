/*
 * Checks Payment rows by SyncGuid. The Guid-based base class gathers the local Guids in the date
 * range, and Query fetches the full rows for the Guids that head office reports missing, for
 * upload.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class PaymentChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\Payment.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [Payment] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "Payment";
            }
        }
    }
}
