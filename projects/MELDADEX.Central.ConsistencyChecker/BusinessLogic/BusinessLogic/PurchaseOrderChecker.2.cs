/*
 * Configures the number-keyed consistency check for PurchaseOrder rows. It supplies the rule file,
 * the single-row query and the table name, lists the IDs last updated within the checker's date
 * window, and provides a PurchaseOrderBoBuilder for constructing business objects.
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

    public class PurchaseOrderChecker : NumberEntityChecker
    {
        protected override string RuleFile => "RuleFiles\\PurchaseOrder.xml";

        protected override string Query => "SELECT * FROM [PurchaseOrder] WITH (NOLOCK) WHERE [ID] ='{0}'";

        protected override string TableName => "PurchaseOrder";

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            List<int> results = new List<int>();

            // The window bounds come from the FromDate and ToDate properties and are inclusive;
            // the resulting IDs are sorted ascending before being returned.
            SqlCommand command = new SqlCommand("SELECT [ID] FROM [PurchaseOrder] WITH (NOLOCK) WHERE "
                                                + "[LastUpdated] >= @fromDate AND [LastUpdated] <= @toDate");
            command.Parameters.AddWithValue("@fromDate", this.FromDate);
            command.Parameters.AddWithValue("@toDate", this.ToDate);

            results = DataHelpers.ExecuteQuery<int>(ConnectionString, command).OrderBy(o => o).ToList();
            return results;
        }

        /// <summary>
        /// Overrides the base builder so purchase orders get their own builder; a new instance is
        /// created on each call.
        /// </summary>
        protected override BoBuilder OnGetBoBuilder()
        {
            return new PurchaseOrderBoBuilder();
        }
    }
}
