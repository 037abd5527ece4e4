/*
 * Carries per-job input for business-object workers: a query and the original object, plus, in the
 * generic form, the IDs to process and the success and error callbacks.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    using System;
    using System.Collections.Generic;
    using MELDADEX.Communication.Core.Models;

    public abstract class BoWorkerData
    {
        public string Query { get; set; }

        public BusinessObject OriginalBo { get; set; }
    }

    public abstract class BoWorkerData<TId> : BoWorkerData
    {
        public List<TId> IdCollection { get; set; }

        public Action<TId, string> Callback { get; set; }

        public Action<Exception> Error { get; set; }
    }
}
