/*
 * Checks TimeClock rows by date. Besides the rule file, per-ID select template and table name, it
 * lists local TimeClock IDs whose TimeIn lies between the checker's FromDate and ToDate
 * properties. Both ends are inclusive, the dates are formatted with SqlValueHelper.ToSQLString,
 * and the result is sorted ascending.
 */
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TimeClockChecker : NumberEntityChecker
    {
        protected override string RuleFile { get { return @"RuleFiles\TimeClock.xml"; } }
        protected override string Query { get { return "SELECT * FROM [TimeClock] WITH (NOLOCK) WHERE [ID] ='{0}'"; } }
        protected override string TableName { get { return "TimeClock"; } }

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            List<int> existNumbers = new List<int>();

            return DataHelpers.ExecuteQuery<int>(ConnectionString, new System.Data.SqlClient.SqlCommand($"SELECT [ID] FROM [TimeClock] WITH (NOLOCK) WHERE [TimeIn] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [TimeIn] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'")).OrderBy(o => o).ToList();
        }
    }
}
