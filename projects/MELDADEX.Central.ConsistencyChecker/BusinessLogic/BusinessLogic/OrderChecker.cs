/*
 * Checks Order rows by numeric ID, limited to the store ID given to the constructor and to the
 * run's time range. The number-based base class then drops the IDs head office already holds and
 * resends the rest.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class OrderChecker : NumberEntityChecker
    {
        int storeID;

        public OrderChecker(int StoreID)
        {
            storeID = StoreID;
        }

        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\Order.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [Order] WITH (NOLOCK) WHERE [ID] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "Order";
            }
        }

        /// <summary>
        /// Filters [Time] from the run's FromDate to its ToDate, both ends included. The IDs are
        /// returned sorted ascending because the base class takes the first and last entries as the
        /// extremes.
        /// </summary>
        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            var commandText = $"SELECT [ID] FROM [Order] WITH (NOLOCK) " +
                $"WHERE [StoreID] = {storeID} AND [Time] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [Time] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'";

            var sqlCommand = new SqlCommand(commandText);
            var result = DataHelpers.ExecuteQuery<int>(this.ConnectionString, sqlCommand);

            return result.OrderBy(o => o).ToList();
        }
    }
}
