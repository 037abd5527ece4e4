/*
 * Turns a date range into a transaction-number range, then checks an entity keyed by number within
 * that range. Initialization sets the range to 0 through int.MaxValue under SyncAll; otherwise it
 * uses the smallest and largest transaction numbers in the dates. The range travels in the checker
 * model. The callback then fetches the store's numbers in that range and, unless existing data
 * must be refreshed, drops those covered by the model's IdCollection ranges. Whatever remains is
 * reported and queued to a number builder.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public abstract class TransactionEntityChecker : EntityChecker<TransactionEntityCheckerModel, int, NumberBoWorkerData>
    {
        /// <summary>
        /// Expected to return numbers sorted ascending, because the callback reads the first entry
        /// as the minimum and the last as the maximum.
        /// </summary>
        protected abstract List<int> OnGetExistNumbers(int fromTransactionNumber, int toTransactionNumber);

        public int FromTransactionNumber { get; set; }

        public int ToTranscationNumber { get; set; }

        protected override string CheckMissingApi => "CompareMissingTransEntity";

        protected override void OnInitialize(EntityCheckerInitArgument argument)
        {
            base.OnInitialize(argument);

            // SyncAll spans every possible number, so no database lookup is made.
            if (SyncAll)
            {
                this.FromTransactionNumber = 0;
                this.ToTranscationNumber = int.MaxValue;
                
                return;
            }

            using (var conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand("SELECT MIN(TransactionNumber), MAX(TransactionNumber) FROM [Transaction] WHERE [Time] >= @FromDate AND [Time] <= @ToDate", conn))
                {
                    cmd.Parameters.AddWithValue("@FromDate", this.FromDate);
                    cmd.Parameters.AddWithValue("@ToDate", this.ToDate);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // MIN and MAX return NULL when no transaction falls in the dates, and both
                        // then become 0. For example, an empty week gives the range 0 to 0.
                        if (reader.Read())
                        {
                            this.FromTransactionNumber = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                            this.ToTranscationNumber = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                        }
                        return;
                    }
                }
            }
        }

        protected override TransactionEntityCheckerModel GetCheckerModel(int storeID, DateTime fromDate, DateTime toDate, bool syncAll)
        {
            var checkerModel = base.GetCheckerModel(storeID, fromDate, toDate, syncAll);
            checkerModel.FromTransactionNumber = FromTransactionNumber;
            checkerModel.ToTransactionNumber = ToTranscationNumber;

            return checkerModel;
        }

        protected override bool OnCheckMissingCallback(TransactionEntityCheckerModel checkerModel)
        {
            var existingEntryCount = 0;

            // A reply that failed or could not be read arrives as a null model: nothing to resend.
            if (checkerModel == null)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            var queryResult = OnGetExistNumbers(checkerModel.FromTransactionNumber, checkerModel.ToTransactionNumber);
            // With no store numbers in range, the check is marked complete without worker data and
            // nothing is queued.
            if (queryResult.Count == 0)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            var minimumResultValue = queryResult[0];
            existingEntryCount = queryResult[queryResult.Count - 1];
            // Ends the check when the first number is greater than the last.
            if (minimumResultValue > existingEntryCount)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            if (!this.UpdateExistingData)
            {
                // IdCollection is read as inclusive start and end pairs. For example, [5,7,10,10]
                // removes 5, 6, 7 and 10, and only numbers outside every pair are kept.
                for (int i = 0; i <= checkerModel.IdCollection.Count - 1; i += 2)
                {
                    for (int j = checkerModel.IdCollection[i]; j <= checkerModel.IdCollection[i + 1]; j++)
                    {
                        if (queryResult.Contains(j))
                        {
                            queryResult.Remove(j);
                        }
                    }
                }
            }

            var workerData = new NumberBoWorkerData
            {
                IdCollection = queryResult,
                OriginalBo = this.OriginalBo,
                Query = this.Query,
                Callback = new Action<int, string>(this.OnBuildJobCallBack),
                Error = new Action<Exception>(this.OnWorkerError)
            };

            // The report receives the worker data before the empty test, so an empty result is
            // still recorded as complete.
            this.Report.CheckMissingComplete(workerData);
            if (queryResult.Count == 0) return false;

            this.OnEnqueueWorkerData(workerData);

            return true;
        }

        /// <summary>
        /// Returns a number builder, whose int ID lists match this checker's transaction numbers.
        /// </summary>
        protected override BoBuilder OnGetBoBuilder()
        {
            return new NumberBoBuilder();
        }
    }
}
