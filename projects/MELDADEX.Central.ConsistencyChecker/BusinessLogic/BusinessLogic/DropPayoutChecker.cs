/*
 * Checks the DropPayout table by ID. It supplies the rule file and the query that loads rows for a
 * list of IDs, and it keeps the base builder. OnGetExistNumbers lists the IDs of rows whose Time
 * falls in the range, sorted ascending.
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
    public class DropPayoutChecker : NumberEntityChecker
    {
        protected override string RuleFile => @"RuleFiles\DropPayout.xml";

        protected override string Query => "SELECT * FROM [DropPayout] WITH (NOLOCK) WHERE [ID] in ({0})";

        protected override string TableName => "DropPayout";

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            // Both bounds are inclusive, so a row stamped exactly at ToDate is counted.
            var query = "SELECT [ID] FROM [DropPayout] WITH (NOLOCK) " +
                        "WHERE [Time] >= @fromDate AND [Time] <= @toDate";
            var command = new SqlCommand(query);
            command.Parameters.Add("@fromDate", SqlDbType.DateTime2).Value = this.FromDate;
            command.Parameters.Add("@toDate", SqlDbType.DateTime2).Value = this.ToDate;
            return DataHelpers.ExecuteQuery<int>(this.ConnectionString, command).OrderBy(o => o).ToList();
        }
    }
}
