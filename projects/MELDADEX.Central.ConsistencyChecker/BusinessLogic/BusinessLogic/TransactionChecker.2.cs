/*
 * Checks Transaction rows, keyed by TransactionNumber instead of an ID column. The per-ID template
 * matches [TransactionNumber], and the existing-number list holds TransactionNumber values whose
 * Time lies between the checker's FromDate and ToDate properties, inclusive at both ends,
 * formatted with SqlValueHelper.ToSQLString and sorted ascending.
 */
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TransactionChecker : NumberEntityChecker
    {
        protected override string RuleFile { get { return @"RuleFiles\Transaction.xml"; } }
        protected override string Query { get { return "SELECT * FROM [Transaction] WITH (NOLOCK) WHERE [TransactionNumber] ='{0}'"; } }
        protected override string TableName { get { return "Transaction"; } }

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            List<int> existNumbers = new List<int>();

            return DataHelpers.ExecuteQuery<int>(ConnectionString, new System.Data.SqlClient.SqlCommand($"SELECT [TransactionNumber] FROM [Transaction] WITH (NOLOCK) WHERE [Time] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [Time] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'")).OrderBy(o => o).ToList();
        }
    }
}
