/*
 * Checks TransactionEntry rows within a transaction-number range. It gives
 * TransactionEntityChecker the rule file, the per-ID select template and the table name. It lists
 * local TransactionEntry IDs whose TransactionNumber falls inside the inclusive range, sorted
 * ascending, because the base reads the first and last entries as bounds.
 */
using MELDADEX.Framework.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TransactionEntryChecker : TransactionEntityChecker
    {
        protected override string RuleFile { get { return @"RuleFiles\TransactionEntry.xml"; } }
        protected override string Query { get { return "SELECT * FROM [TransactionEntry] WITH (NOLOCK) WHERE [ID] ='{0}'"; } }
        protected override string TableName { get { return "TransactionEntry"; } }

        protected override List<int> OnGetExistNumbers(int fromTransactionNumber, int toTransactionNumber)
        {
            List<int> existNumbers = new List<int>();

            return DataHelpers.ExecuteQuery<int>(ConnectionString, new System.Data.SqlClient.SqlCommand($"SELECT [ID] FROM [TransactionEntry] WITH (NOLOCK) WHERE [TransactionNumber] >= {fromTransactionNumber} AND [TransactionNumber] <= {toTransactionNumber}")).OrderBy(o => o).ToList();
        }
    }
}
