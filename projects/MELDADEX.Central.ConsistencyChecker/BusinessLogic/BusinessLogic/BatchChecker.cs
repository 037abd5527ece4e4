/*
 * Checks the Batch table by batch number. It supplies the rule file, the query that loads batches
 * for a list of numbers and the BatchBoBuilder that turns them into business objects.
 * OnGetExistNumbers lists the batch numbers in the check range, sorted ascending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class BatchChecker : NumberEntityChecker
    {
        protected override string RuleFile =>  @"RuleFiles\Batch.xml";

        protected override string Query => "SELECT * FROM [Batch] WITH (NOLOCK) WHERE [BatchNumber] in ({0})";

        protected override string TableName => "Batch";

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            // Both bounds are inclusive, so a batch that opened exactly at ToDate is counted.
            var query = "SELECT [BatchNumber] FROM [Batch] WITH (NOLOCK) " +
                        "WHERE [OpeningTime] >= @fromDate AND [OpeningTime] <= @toDate";
            var command = new SqlCommand(query);
            // DateTime2 keeps the full precision of the bounds when they are compared with
            // OpeningTime.
            command.Parameters.Add("@fromDate", SqlDbType.DateTime2).Value = this.FromDate;
            command.Parameters.Add("@toDate", SqlDbType.DateTime2).Value = this.ToDate;
            return DataHelpers.ExecuteQuery<int>(this.ConnectionString, command).OrderBy(o => o).ToList();
        }

        protected override BoBuilder OnGetBoBuilder()
        {
            return new BatchBoBuilder();
        }
    }
}
