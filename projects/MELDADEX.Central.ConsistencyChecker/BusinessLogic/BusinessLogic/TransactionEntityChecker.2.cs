/*
 * Base for checkers of transaction-owned rows that are compared by transaction-number range
 * instead of by date. Initialisation turns the date range into a transaction-number span, and
 * GetCheckerModel copies that span into the model. OnCheckMissingCallback removes the model's ID
 * ranges from the local IDs returned by the subclass's OnGetExistNumbers. The remaining IDs are
 * queued as NumberBoWorkerData for a NumberBoBuilder.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public abstract class TransactionEntityChecker : EntityChecker<TransactionEntityCheckerModel, int, NumberBoWorkerData>
    {
        #region Properties
        public int FromTransactionNumber { get; set; }
        public int ToTranscationNumber { get; set; }

        protected override string CheckMissingApi
        {
            get
            {
                return "CompareMissingTransEntity";
            }
        }
        #endregion

        #region EntityChecker
        protected override void OnInitialize(EntityCheckerInitArgument argument)
        {
            // The base call comes first, since the branch below reads SyncAll, ConnectionString,
            // FromDate and ToDate.
            base.OnInitialize(argument);

            if (SyncAll)
            {
                FromTransactionNumber = 0;
                ToTranscationNumber = int.MaxValue;
            }
            else
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    // The lower bound is the smallest number with Time at or after FromDate, and
                    // the upper bound is the largest with Time at or before ToDate. Each bound is
                    // 0 when no row matches (DBNull). For example, dates matching transactions 100
                    // to 250 give 100..250.
                    object minTransaction = DataHelpers.ExecuteScalar(conn, $"SELECT MIN(TransactionNumber) FROM [Transaction] WHERE [Time] >= '{SqlValueHelper.ToSQLString(this.FromDate)}'");
                    FromTransactionNumber = minTransaction == DBNull.Value ? 0 : Convert.ToInt32(minTransaction);
                    object maxTransaction = DataHelpers.ExecuteScalar(conn, $"SELECT MAX(TransactionNumber) FROM [Transaction] WHERE [Time] <= '{SqlValueHelper.ToSQLString(this.ToDate)}'");
                    ToTranscationNumber = maxTransaction == DBNull.Value ? 0 : Convert.ToInt32(maxTransaction);
                }
            }
        }

        /// <summary>
        /// Gets the checker model
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="syncAll"></param>
        /// <returns></returns>
        protected override TransactionEntityCheckerModel GetCheckerModel(int storeID, DateTime fromDate, DateTime toDate, bool syncAll)
        {
            TransactionEntityCheckerModel model = base.GetCheckerModel(storeID, fromDate, toDate, syncAll);
            model.FromTransactionNumber = this.FromTransactionNumber;
            model.ToTransactionNumber = this.ToTranscationNumber;

            return model;
        }

        protected override bool OnCheckMissingCallback(TransactionEntityCheckerModel checkerModel)
        {
            int toTransationNumber = 0;
            // Starts as the sorted local IDs in the range; IDs covered by the model's ranges are
            // removed below, leaving those to send.
            var missingCollection = this.OnGetExistNumbers(checkerModel.FromTransactionNumber, checkerModel.ToTransactionNumber);
            if (missingCollection.Count == 0)
            {
                Report.CheckMissingComplete();//For statistics report purpose
                return false;
            }

            int startNumber = missingCollection[0];
            toTransationNumber = missingCollection[missingCollection.Count - 1];
            if (startNumber > toTransationNumber)
            {
                Report.CheckMissingComplete();//For statistics report purpose
                return false;
            }

            // IdCollection is read as inclusive [start, end] pairs, so it needs an even count. For
            // example, local IDs 5,6,7,9 with the pair 5..7 leave only 9.
            for (int i = 0; i <= checkerModel.IdCollection.Count - 1; i = i + 2)
            {
                for (int j = checkerModel.IdCollection[i]; j <= checkerModel.IdCollection[i + 1]; j++)
                {
                    if (missingCollection.Contains(j))
                    {
                        missingCollection.Remove(j);
                    }
                }
            }

            var workerData = new NumberBoWorkerData()
            {
                IdCollection = missingCollection,
                OriginalBo = this.OriginalBo,
                Query = this.Query,
                Callback = this.OnBuildJobCallBack,
                Error = this.OnWorkerError
            };
            //For statistics report purpose
            Report.CheckMissingComplete(workerData);

            // The report already has the worker data. The method returns false when every local ID
            // was covered and true once the rest are queued.
            if (missingCollection.Count == 0) { return false; }
            OnEnqueueWorkerData(workerData);

            return true;
        }
        #endregion

        #region EntityChecker
        protected override BoBuilder OnGetBoBuilder()
        {
            return new NumberBoBuilder();
        }
        #endregion

        /// <summary>
        /// Must return IDs sorted ascending; OnCheckMissingCallback takes the first and last
        /// entries as bounds.
        /// </summary>
        protected abstract List<int> OnGetExistNumbers(int fromTransactionNumber, int toTransactionNumber);
    }
}
