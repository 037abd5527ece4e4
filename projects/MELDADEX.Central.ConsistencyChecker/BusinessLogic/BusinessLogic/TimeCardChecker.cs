/*
 * Checks TimeCard rows by numeric ID, taking the local cards whose TimeIn lies in the run's range.
 * The number-based base class then removes the IDs head office already has and resends the rest.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TimeCardChecker : NumberEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\TimeCard.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [TimeCard] WITH (NOLOCK) WHERE [ID] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "TimeCard";
            }
        }

        /// <summary>
        /// Both ends of the range are included. The IDs are sorted ascending because the base class
        /// reads the first and last entries as the lowest and highest numbers.
        /// </summary>
        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            var commandText = $"SELECT [ID] FROM [TimeCard] WITH (NOLOCK) " +
                $"WHERE [TimeIn] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [TimeIn] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'";

            var sqlCommand = new SqlCommand(commandText);
            var result = DataHelpers.ExecuteQuery<int>(this.ConnectionString, sqlCommand);

            return result.OrderBy(o => o).ToList();
        }
    }
}
