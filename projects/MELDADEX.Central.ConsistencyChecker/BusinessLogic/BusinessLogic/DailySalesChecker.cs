/*
 * Checks the DailySales table for one sales type fixed at construction. The type chooses both the
 * rule file and the model name shown in the log: 1 supplier, 2 category, 3 department, 4 register,
 * 5 cashier, 6 sales rep, and any other value the plain daily-sales variant. OnGetExistNumbers
 * lists the IDs of rows of that type whose Date lies in the range, sorted ascending. The loading
 * query then selects rows by a list of IDs.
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
    public class DailySalesChecker : NumberEntityChecker
    {
        /// <summary>
        /// The DailySales [Type] codes the console passes; 1 to 6 pick the six rule files below.
        /// </summary>
        public enum DailySalesType
        {
            CurrentDate = 1,
            MonthToDate,
            ThirteenLastSalesWeek,
            QuarterToDate,
            YearToDate,
            SpecifiedDate
        }

        public DailySalesChecker(int dailySalesType)
        {
            this.SalesType = dailySalesType;
        }

        public DailySalesChecker(DailySalesType dailySalesType) : this((int)dailySalesType)
        {
        }

        protected int SalesType { get; }

        protected override string RuleFile
        {
            get
            {
                // For example, 4 gives DailySales_Register.xml, while 0 or 7 falls through to
                // DailySales.xml.
                switch(this.SalesType)
                {
                    case 1:
                        return @"RuleFiles\DailySales_Supplier.xml";
                    case 2:
                        return @"RuleFiles\DailySales_Category.xml";
                    case 3:
                        return @"RuleFiles\DailySales_Department.xml";
                    case 4:
                        return @"RuleFiles\DailySales_Register.xml";
                    case 5:
                        return @"RuleFiles\DailySales_Cashier.xml";
                    case 6:
                        return @"RuleFiles\DailySales_SalesRep.xml";
                    default:
                        return @"RuleFiles\DailySales.xml";
                }
            }
        }
        protected override string Query => "SELECT * FROM [DailySales] WITH (NOLOCK) WHERE [ID] in ({0})";

        protected override string TableName => "DailySales";

        protected override string ModelName
        {
            get
            {
                // The cases mirror the RuleFile switch, so a type gets a matching rule file and
                // log name.
                switch (this.SalesType)
                {
                    case 1:
                        return "SUPPLIER DAILYSALES";
                    case 2:
                        return "CATEGORY DAILYSALES";
                    case 3:
                        return "DEPARTMENT DAILYSALES";
                    case 4:
                        return "REGISTER DAILYSALES";
                    case 5:
                        return "CASHIER DAILYSALES";
                    case 6:
                        return "SALESREP DAILYSALES";
                    default:
                        return "DAILYSALES";
                }
            }
        }

        protected override List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate)
        {
            var query = "SELECT [ID] FROM [DailySales] WITH (NOLOCK) " +
                        "WHERE [Type] = @type AND [Date] >= @fromDate AND [Date] <= @toDate";
            var command = new SqlCommand(query);
            // The raw constructor value is used as the filter. A type outside 1 to 6 picks the
            // default rule file but still filters on that number.
            command.Parameters.Add("@type", SqlDbType.Int).Value = this.SalesType;
            command.Parameters.Add("@fromDate", SqlDbType.DateTime2).Value = this.FromDate;
            command.Parameters.Add("@toDate", SqlDbType.DateTime2).Value = this.ToDate;

            return DataHelpers.ExecuteQuery<int>(this.ConnectionString, command).OrderBy(o => o).ToList();
        }

        protected override BoBuilder OnGetBoBuilder()
        {
            // This override uses the base builder unchanged.
            return base.OnGetBoBuilder();
        }
    }
}
