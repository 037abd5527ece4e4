/*
 * Holds the input for one background business-object job: a query text and the original business
 * object. The generic form adds the collected ID list and callbacks for progress and errors.
 */
using System;
using System.Collections.Generic;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public abstract class BoWorkerData
    {
        public string Query { get; set; }

        public BusinessObject OriginalBo { get; set; }
    }

    public abstract class BoWorkerData<TId> : BoWorkerData
    {
        public List<TId> IdCollection { get; set; }

        public Action<int, string> Callback { get; set; }

        public Action<Exception> Error { get; set; }
    }
}
