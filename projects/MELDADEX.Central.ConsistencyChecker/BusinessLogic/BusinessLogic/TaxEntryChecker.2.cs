/*
 * Checks TaxEntry rows within a transaction-number range. It gives TransactionEntityChecker the
 * rule file, the per-ID select template and the table name. It lists local TaxEntry IDs whose
 * TransactionNumber falls inside the inclusive range, sorted ascending, because the base reads the
 * first and last entries as bounds.
 */
using MELDADEX.Framework.Helpers;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;


namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TaxEntryChecker : TransactionEntityChecker
    {
        protected override string RuleFile { get { return @"RuleFiles\TaxEntry.xml"; } }
        protected override string Query { get { return "SELECT * FROM [TaxEntry] WITH (NOLOCK) WHERE [ID] ='{0}'"; } }
        protected override string TableName { get { return "TaxEntry"; } }

        protected override List<int> OnGetExistNumbers(int fromTransactionNumber, int toTransactionNumber)
        {
            List<int> existNumbers = new List<int>();

            return DataHelpers.ExecuteQuery<int>(ConnectionString, new SqlCommand($"SELECT [ID] FROM [TaxEntry] WITH (NOLOCK) WHERE [TransactionNumber] >= {fromTransactionNumber} AND [TransactionNumber] <= {toTransactionNumber}")).OrderBy(o => o).ToList();
        }
    }
}
