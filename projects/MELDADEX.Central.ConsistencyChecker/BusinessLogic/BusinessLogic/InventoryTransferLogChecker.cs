/*
 * Checks InventoryTransferLog rows by numeric ID. OnGetExistNumbers lists the local IDs whose
 * DateTransferred falls in the run's range, and the number-based base class drops those head
 * office already holds before resending the rest through Query.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class InventoryTransferLogChecker : NumberEntityChecker
    {
        protected override string RuleFile
        {
            get
            {
                return "RuleFiles\\InventoryTransferLog.xml";
            }
        }

        protected override string Query
        {
            get
            {
                return "SELECT * FROM [InventoryTransferLog] WITH (NOLOCK) WHERE [ID] in ({0})";
            }
        }

        protected override string TableName
        {
            get
            {
                return "InventoryTransferLog";
            }
        }

        /// <summary>
        /// The bounds come from the run's FromDate and ToDate and include both ends. The list is
        /// sorted ascending because the base class reads its first and last entries as the lowest
        /// and highest numbers.
        /// </summary>
        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            var commandText = $"SELECT [ID] FROM [InventoryTransferLog] WITH (NOLOCK) " +
                $"WHERE [DateTransferred] >= '{SqlValueHelper.ToSQLString(this.FromDate)}' AND [DateTransferred] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'";

            var sqlCommand = new SqlCommand(commandText);

            var result = DataHelpers.ExecuteQuery<int>(this.ConnectionString, sqlCommand);

            return result.OrderBy(o => o).ToList();
        }
    }
}
