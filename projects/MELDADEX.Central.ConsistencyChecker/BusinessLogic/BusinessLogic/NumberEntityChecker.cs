/*
 * Compares numbered records. The model's IdCollection is sent empty, and the server's reply is
 * read as start and end pairs of numbers to skip. OnCheckMissingCallback loads the local numbers
 * in the date range, removes every number inside those pairs and queues the rest to be built and
 * uploaded.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public abstract class NumberEntityChecker : EntityChecker<NumberCheckerModel, int, NumberBoWorkerData>
    {
        protected override string CheckMissingApi
        {
            get
            {
                return "CompareMissingNumber";
            }
        }

        protected abstract List<int> OnGetExistNumbers(DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Example: local numbers 1 to 10 and a reply of [1, 4, 7, 8] remove 1 to 4 and 7 to 8,
        /// which leaves 5, 6, 9 and 10 to resend. With UpdateExistingData set, nothing is removed
        /// and every local number is resent.
        /// </summary>
        protected override bool OnCheckMissingCallback(NumberCheckerModel checkerModel)
        {
            var intialNumber = 0;
            var endNumber = 0;

            // A reply that failed or could not be read arrives as a null model: nothing to resend.
            if (checkerModel == null)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            var numbers = this.OnGetExistNumbers(checkerModel.FromDate, checkerModel.ToDate);
            
            if (numbers.Count == 0)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            // Check Initial number and end number to make sure system doesn't resend all from the blank database
            intialNumber = numbers[0];
            endNumber = numbers[numbers.Count - 1];

            if (intialNumber > endNumber)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            if (!this.UpdateExistingData)
            {
                // Reads IdCollection two entries at a time, each pair being one range that
                // includes both ends; an empty reply removes nothing.
                for (int i = 0; i <= checkerModel.IdCollection.Count - 1; i += 2)
                {
                    for (int missingId = checkerModel.IdCollection[i]; missingId <= checkerModel.IdCollection[i + 1]; missingId++)
                    {
                        if (numbers.Contains(missingId))
                        {
                            numbers.Remove(missingId);
                        }
                    }
                }
            }
            
            var boWorkerData = new NumberBoWorkerData
            {
                IdCollection = numbers,
                OriginalBo = this.OriginalBo,
                Query = Query,
                Callback = this.OnBuildJobCallBack,
                Error = this.OnWorkerError
            };

            this.Report.CheckMissingComplete(boWorkerData);

            // The report still receives the worker data when no numbers are left, but no build is
            // queued.
            if (numbers.Count == 0)
            {
                return false;
            }

            this.OnEnqueueWorkerData(boWorkerData);

            return true;
        }

        protected override BoBuilder OnGetBoBuilder()
        {
            return new NumberBoBuilder();
        }
    }
}
