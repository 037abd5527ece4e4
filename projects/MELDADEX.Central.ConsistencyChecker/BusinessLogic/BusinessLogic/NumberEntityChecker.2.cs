/*
 * Works out which locally stored numbers in a date range still need sending by subtracting the
 * ranges in the server's reply from the numbers a subclass loads through OnGetExistNumbers. The
 * numbers left over go into a NumberBoWorkerData, which is always handed to the report. That data
 * is queued for a NumberBoBuilder only when it is not empty.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
    using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
    using MELDADEX.Communication.Core.Models;

    public abstract class NumberEntityChecker : EntityChecker<NumberCheckerModel, int, NumberBoWorkerData>
    {

        protected override string CheckMissingApi => "CompareMissingNumber";

        protected override bool OnCheckMissingCallback(NumberCheckerModel checkerModel)
        {
            int lastNumber = 0;

            // A reply that failed or could not be read arrives as a null model: nothing to resend.
            if (checkerModel == null)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            var existNumbers = this.OnGetExistNumbers(checkerModel.FromDate, checkerModel.ToDate);

            if (existNumbers.Count == 0)
            {
                this.Report.CheckMissingComplete();
                return false;
            }

            // Only the first and last entries are compared. When the first is larger, the check
            // ends with zero missing and nothing is queued.
            int firstNumber = existNumbers[0];
            lastNumber = existNumbers[existNumbers.Count - 1];
            if (firstNumber > lastNumber)
            {
                this.Report.CheckMissingComplete();
                return false;
            }
            
            // Each pass reads entries i and i + 1 as one range that includes both ends. For
            // example, local numbers 2, 3 and 6 with a reply of [3, 5] drop 3 and keep 2 and 6.
            for (int i = 0; i <= checkerModel.IdCollection.Count - 1; i += 2)
            {
                for (int j = checkerModel.IdCollection[i]; j <= checkerModel.IdCollection[i + 1]; j++)
                {
                    if (existNumbers.Contains(j))
                    {
                        existNumbers.Remove(j);
                    }
                }
            }

            var boWorkerData = new NumberBoWorkerData()
            {
                IdCollection = existNumbers,
                OriginalBo = this.OriginalBo,
                Query = this.Query,
                Callback = this.OnBuildJobCallBack,
                Error = this.OnWorkerError
            };
            // The report is told before the empty check, so its TotalMissing becomes the count
            // left over, which may be zero.
            this.Report.CheckMissingComplete(boWorkerData);

            if (existNumbers.Count == 0)
            {
                return false;
            }

            this.OnEnqueueWorkerData(boWorkerData);

            return true;
        }

        protected abstract List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate);

        protected override BoBuilder OnGetBoBuilder()
        {
            return new NumberBoBuilder();
        }
    }
}
