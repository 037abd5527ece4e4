/*
 * Gives the number-based checker the Transaction table, its rule file and a row query. It also
 * lists the store's transaction numbers whose Time falls in the checker's date range, sorted
 * ascending so the first and last are the minimum and maximum.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TransactionChecker : NumberEntityChecker
    {
        protected override string RuleFile => "RuleFiles\\Transaction.xml";

        /// <summary>
        /// The {0} placeholder is filled with one batch of numbers joined by commas, e.g.
        /// 101,102,103.
        /// </summary>
        protected override string Query => "SELECT * FROM [Transaction] WITH (NOLOCK) WHERE [TransactionNumber] in ({0})";

        protected override string TableName => "Transaction";

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            // Both bounds come from the FromDate and ToDate properties and are inclusive.
            var command = new SqlCommand("SELECT [TransactionNumber] FROM [Transaction] WITH (NOLOCK) WHERE [Time] >= @FromDate AND [Time] <= @ToDate");
            command.Parameters.AddWithValue("@FromDate", this.FromDate);
            command.Parameters.AddWithValue("@ToDate", this.ToDate);

            var queryResult = DataHelpers.ExecuteQuery<int>(ConnectionString, command);

            return queryResult.OrderBy(o => o).ToList();
        }
    }
}
