/*
 * Resends the records of one table that head office lacks, as a three-stage pipeline: Run asks the
 * central server to compare IDs, a single BoWorker builds a business object for each returned
 * record, and a pool of ApiWorkers posts each object as a job. Requests of both kinds share one
 * queue, and each finished call releases the next one. A completion check runs after each post and
 * whenever the build queue runs dry. OnInitialize must run before Run, because it creates the
 * BoWorker and the Report.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers;
    using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Framework.Helpers;

    public abstract class EntityChecker<T, TId, TBoWorkerData> : MELDADEXFlashComponent<EntityCheckerInitArgument>, IEntityChecker
        where T : CheckerModel<TId>, new()
        where TBoWorkerData : BoWorkerData<TId>, new()
    {
        /// <summary>
        /// A single builder shared by all worker data; WaitOrBuildJob starts it only while it is
        /// idle, so builds never overlap.
        /// </summary>
        private BoWorker boWorker;
        /// <summary>
        /// Compare and post requests waiting for a free ApiWorker; WaitOrSendApi drains it one
        /// request per call.
        /// </summary>
        private ConcurrentQueue<ApiRequest> apiRequest = new ConcurrentQueue<ApiRequest>();
        /// <summary>
        /// The queue is only enumerated and never dequeued, so workers are reused for many
        /// requests.
        /// </summary>
        private ConcurrentQueue<ApiWorker> apiWorkers = new ConcurrentQueue<ApiWorker>();
        /// <summary>
        /// Worker data waiting for the BoWorker: OnEnqueueWorkerData fills it and WaitOrBuildJob
        /// empties it.
        /// </summary>
        private ConcurrentQueue<BoWorkerData> BoWorkerData = new ConcurrentQueue<BoWorkerData>();

        protected virtual string PostJobApi { get; } = "PostJob";

        protected abstract string CheckMissingApi { get; }

        protected virtual int MaximumAPICall { get; } = 3;

        protected abstract string TableName { get; }

        /// <summary>
        /// Copied unchanged into every worker data for the BoWorker.
        /// </summary>
        protected abstract string Query { get; }

        protected abstract string RuleFile { get; }

        public EntityChecker()
        {
            // The rule file is resolved against the application base directory and parsed once
            // here, then reused as OriginalBo for every worker data.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.RuleFile);
            this.OriginalBo = BusinessObject.ProcessRuleFile(file);
        }

        public string CentralRestServerUrl => this.InitArgument.CentralRestServerUrl;

        public string ConnectionString => this.InitArgument.DbConnectionString;

        /// <summary>
        /// Set at the start of Run and cleared only by Complete.
        /// </summary>
        public bool IsRunning { get; private set; }

        public DateTime FromDate => this.InitArgument.FromDate;

        public DateTime ToDate => this.InitArgument.ToDate;

        public bool SyncAll => this.InitArgument.SyncAll;

        public EntityCheckerReport Report { get; private set; }

        protected virtual BusinessObject OriginalBo { get; }


        public void Run()
        {
            this.IsRunning = true;

            for (int i = 0; i < this.MaximumAPICall; i++)
            {
                this.apiWorkers.Enqueue(new ApiWorker(this.CentralRestServerUrl));
            }

            // A missing row or a value that isn't an int gives 0, which ends the run at once with
            // no compare.
            int storeID = (DataHelpers.ExecuteScalar(ConnectionString, "SELECT TOP (1) [StoreID] FROM [dbo].[Configuration]") as int?).GetValueOrDefault();

            if (storeID == 0)
            {
                this.Complete();
                return;
            }

            T model = this.GetCheckerModel(storeID, this.FromDate, this.ToDate, this.SyncAll);

            this.Report.CheckMissing();
            // SyncAll skips the server compare and passes the locally built model straight to the
            // build phase, which sends its own posts, so Run returns without WaitOrSendApi.
            if (this.SyncAll)
            {
                this.CheckMissingCallback(model);
                return;
            }

            // The whole model goes out as a single compare request, whose response string reaches
            // CheckMissingCallback(string).
            this.apiRequest.Enqueue(new ApiRequest(this.CheckMissingApi, model, this.CheckMissingCallback));

            // Sends the request now if a worker is free.
            this.WaitOrSendApi();
        }

        protected override void OnInitialize(EntityCheckerInitArgument argument)
        {
            base.OnInitialize(argument);

            this.boWorker = new BoWorker(this.ConnectionString, this.OnGetBoBuilder());
            // Each finished build pulls the next queued worker data.
            this.boWorker.RunWorkerCompleted += this.BoWorker_RunWorkerCompleted;

            this.Report = new EntityCheckerReport
            {
                TableName = this.TableName,
                FromDate = this.FromDate,
                ToDate = this.ToDate
            };
        }

        protected abstract BoBuilder OnGetBoBuilder();

        /// <summary>
        /// Fills the request header from the run settings, then lets GetExistIds supply the local
        /// IDs.
        /// </summary>
        protected virtual T GetCheckerModel(int storeID, DateTime fromDate, DateTime toDate, bool syncAll)
        {
            T model = new T()
            {
                StoreId = storeID,
                FromDate = fromDate,
                ToDate = toDate,
                TableName = this.TableName,
                SyncAll = syncAll
            };
            return this.GetExistIds(model);
        }

        /// <summary>
        /// With this default the IdCollection is empty, so under SyncAll OnCheckMissingCallback
        /// finds nothing and the run ends.
        /// </summary>
        protected virtual T GetExistIds(T model)
        {
            model.IdCollection = new System.Collections.Generic.List<TId>();

            return model;
        }

        protected void CheckMissingCallback(string result)
        {
            // A null result marks the check as done and ends the run with nothing built.
            T checkerModel = JsonConvert.DeserializeObject<T>(result);

            if (checkerModel != null)
            {
                this.CheckMissingCallback(checkerModel);
            }
            else
            {
                this.Report.CheckMissingComplete();
                this.Complete();
            }
        }

        protected void CheckMissingCallback(T checkerModel)
        {
            // True means worker data was queued and building starts; false ends the run.
            bool buildJob = this.OnCheckMissingCallback(checkerModel);
            if (buildJob)
            {
                this.WaitOrBuildJob();
            }
            else
            {
                this.Complete();
            }
        }

        protected virtual bool OnCheckMissingCallback(T checkerModel)
        {
            // Null or no IDs: the check is marked done with nothing to resend.
            if (checkerModel == null || checkerModel.IdCollection == null || checkerModel.IdCollection.Count == 0)
            {
                this.Report.CheckMissingComplete();
                return false;
            }

            TBoWorkerData boWorkerData = new TBoWorkerData()
            {
                IdCollection = checkerModel.IdCollection,
                OriginalBo = this.OriginalBo,
                Query = this.Query,
                Callback = this.OnBuildJobCallBack,
                Error = this.OnWorkerError
            };

            // The report records the IDs selected for resending before the data is queued.
            this.Report.CheckMissingComplete((BoWorkerData<TId>)boWorkerData);

            this.OnEnqueueWorkerData(boWorkerData);

            return true;
        }

        protected virtual void OnEnqueueWorkerData(BoWorkerData boWorkerData)
        {
            this.BoWorkerData.Enqueue(boWorkerData);
        }

        protected void WaitOrBuildJob()
        {
            lock (this.boWorkerLocker)
            {
                // While a build runs, its completion event calls back here for the next item.
                if (this.boWorker.IsRunning)
                {
                    return;
                }

                while (this.BoWorkerData.TryDequeue(out BoWorkerData boWorkerData))
                {
                    this.Report.Sync(boWorkerData);
                    this.boWorker.Start(boWorkerData);

                    // If Start leaves the worker idle, the loop goes on to the next item.
                    if (this.boWorker.IsRunning)
                    {
                        return;
                    }
                }

                // The queue is empty, so the run ends only if no post is still pending; otherwise
                // the last post's callback ends it.
                if (this.CheckComplete())
                {
                    this.Complete();
                }
            }
        }

        protected void OnBuildJobCallBack(TId id, string businessObject)
        {
            // The closure captures the record ID, so the post's response is reported against that
            // record.
            this.apiRequest.Enqueue(new ApiRequest(this.PostJobApi, businessObject, (message) => { this.PostJobCallBack(id, message); }));

            this.WaitOrSendApi();
        }

        protected void OnWorkerError(Exception ex)
        {
            this.Report.AppendLog(ex.ToString());
        }

        protected void PostJobCallBack(TId id, string message)
        {
            this.Report.PostjobComplete(id, message);
            // Either ends the run or hands the freed worker the next queued request.
            if (this.CheckComplete())
            {
                this.Complete();
            }
            else
            {
                this.WaitOrSendApi();
            }
        }

        private bool CheckComplete()
        {
            // True only when the builder is idle, no request is waiting and every ApiWorker is
            // idle.
            if (!this.boWorker.IsBusy && this.apiRequest.Count == 0)
            {
                return this.apiWorkers.All(o => !o.IsRunning);
            }

            return false;
        }

        private void Complete()
        {
            this.Report.Complete();

            this.IsRunning = false;
        }

        private void WaitOrSendApi()
        {
            // The lock keeps two callers from giving requests to the same free worker; if every
            // worker is busy, the request waits for the next caller.
            lock (getApiLocker)
            {
                var worker = this.GetFreeApiWorker();
                if (worker == null)
                {
                    return;
                }

                if (!this.apiRequest.TryDequeue(out ApiRequest request))
                {
                    return;
                }

                worker.SendRequest(request);
            }
        }

        private ApiWorker GetFreeApiWorker()
        {
            // Takes the first idle worker in queue order.
            return this.apiWorkers.FirstOrDefault(o => !o.IsRunning);
        }
        private object getApiLocker = new object();
        private object boWorkerLocker = new object();

        private void BoWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Raised after each BoWorker job to chain to the next worker data.
            this.WaitOrBuildJob();
        }
    }
}
