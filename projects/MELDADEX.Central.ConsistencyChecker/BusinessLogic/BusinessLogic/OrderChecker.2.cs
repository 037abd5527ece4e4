/*
 * Configures the number-keyed consistency check for the Order table, keyed by ID and windowed on
 * the Time column, with the base class's business-object builder.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
    using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
    using MELDADEX.Framework.Helpers;
    using System.Data.SqlClient;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;

    public class OrderChecker : NumberEntityChecker
    {
        protected override string RuleFile => "RuleFiles\\Order.xml";

        /// <summary>
        /// Order is bracketed because it is a reserved word in T-SQL; {0} takes a single ID.
        /// </summary>
        protected override string Query => "SELECT * FROM [Order] WITH (NOLOCK) WHERE [ID] ='{0}'";

        protected override string TableName => "Order";

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            List<int> results = new List<int>();

            // The same bracketing applies here; the ID list covers FromDate through ToDate
            // inclusive and is sorted ascending before it is returned.
            SqlCommand command = new SqlCommand("SELECT [ID] FROM [Order] WITH (NOLOCK) WHERE "
                                                + "[Time] >= @fromDate AND [Time] <= @toDate");
            command.Parameters.AddWithValue("@fromDate", this.FromDate);
            command.Parameters.AddWithValue("@toDate", this.ToDate);

            results = DataHelpers.ExecuteQuery<int>(ConnectionString, command).OrderBy(o => o).ToList();
            return results;
        }
    }
}
