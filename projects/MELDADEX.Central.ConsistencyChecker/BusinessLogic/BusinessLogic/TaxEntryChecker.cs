/*
 * Checks TaxEntry rows by numeric ID, choosing local entries by transaction number instead of by
 * date. The ID list it returns feeds the transaction-based base class, and Query loads the rows to
 * resend.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TaxEntryChecker : TransactionEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\TaxEntry.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [TaxEntry] WITH (NOLOCK) WHERE [ID] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "TaxEntry";
            }
        }

        /// <summary>
        /// Both transaction-number bounds are included. The IDs come back sorted ascending by ID,
        /// not by transaction number.
        /// </summary>
        protected override List<int> OnGetExistNumbers(int fromTransactionNumber, int toTransactionNumber)
        {
            var sqlCommand = new SqlCommand($"SELECT [ID] FROM [TaxEntry] " +
                $"WITH (NOLOCK) WHERE [TransactionNumber] >= {fromTransactionNumber} " +
                $"AND [TransactionNumber] <= {toTransactionNumber}");

            var result = DataHelpers.ExecuteQuery<int>(this.ConnectionString, sqlCommand);
            return result.OrderBy(o => o).ToList();
        }
    }
}
