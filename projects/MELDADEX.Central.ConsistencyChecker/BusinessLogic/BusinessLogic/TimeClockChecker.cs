/*
 * Supplies the TimeClock table, rule file and row query to the number-based checker. It lists the
 * store's time-clock row IDs whose TimeIn falls in the checker's date range, sorted ascending.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TimeClockChecker : NumberEntityChecker
    {
        protected override string RuleFile => "RuleFiles\\TimeClock.xml";

        /// <summary>
        /// The {0} placeholder receives each batch's IDs joined by commas, e.g. 4,5,6.
        /// </summary>
        protected override string Query => "SELECT * FROM [TimeClock] WITH (NOLOCK) WHERE [ID] in ({0})";

        protected override string TableName => "TimeClock";

        /// <summary>
        /// Filters on the FromDate and ToDate properties, and both bounds are inclusive.
        /// </summary>
        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            var command = new SqlCommand("SELECT [ID] FROM [TimeClock] WITH (NOLOCK) WHERE [TimeIn] >= @FromDate AND [TimeIn] <= @ToDate");
            command.Parameters.AddWithValue("@FromDate", this.FromDate);
            command.Parameters.AddWithValue("@ToDate", this.ToDate);

            var queryResult = DataHelpers.ExecuteQuery<int>(ConnectionString, command);

            return queryResult.OrderBy(o => o).ToList();
        }
    }
}
