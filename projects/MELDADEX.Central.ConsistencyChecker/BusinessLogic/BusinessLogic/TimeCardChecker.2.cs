/*
 * Checks TimeCard rows by date. Besides the rule file, per-ID select template and table name, it
 * lists local TimeCard IDs whose TimeIn lies between the checker's FromDate and ToDate properties.
 * Both ends are inclusive, the dates are formatted with SqlValueHelper.ToSQLString, and the result
 * is sorted ascending.
 */
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TimeCardChecker : NumberEntityChecker
    {
        protected override string RuleFile { get { return @"RuleFiles\TimeCard.xml"; } }
        protected override string Query { get { return "SELECT * FROM [TimeCard] WITH (NOLOCK) WHERE [ID] ='{0}'"; } }
        protected override string TableName { get { return "TimeCard"; } }

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            List<int> existNumbers = new List<int>();

            return DataHelpers.ExecuteQuery<int>(ConnectionString, new System.Data.SqlClient.SqlCommand($"SELECT [ID] FROM [TimeCard] WITH (NOLOCK) WHERE [TimeIn] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [TimeIn] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'")).OrderBy(o => o).ToList();

        }
    }
}
