/*
 * Finds the records of one table that head office lacks and sends them again. Run reads the store
 * ID, builds a checker model of local IDs through GetCheckerModel and GetExistIds, and queues a
 * compare request, split into batches of MaxIdsPerBatch when the list is large. A fixed pool of
 * ApiWorkers sends the queued requests, at most one per call to WaitOrSendApi, and each callback
 * sends the next. The IDs that come back pass through OnCheckMissingCallback into a queue of
 * worker data. A single BoWorker turns each item into a business object, and each finished object
 * is queued as a PostJob request. OnInitialize must run before Run, because it creates the
 * BoWorker and the Report.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Helpers;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    /// <summary>
    /// T is the model sent to and returned from the compare API, TId is its key type, and
    /// TBoWorkerData is the payload handed to the BoWorker for one build.
    /// </summary>
    public abstract class EntityChecker<T, TId, TBoWorkerData> : MELDADEXFlashComponent<EntityCheckerInitArgument>, IEntityChecker
        where T : CheckerModel<TId>, new()
        where TBoWorkerData : BoWorkerData<TId>, new()
    {
        /// <summary>
        /// Route of the compare call: the request body is the checker model, and the response is
        /// deserialized back into T.
        /// </summary>
        protected abstract string CheckMissingApi { get; }

        protected abstract string TableName { get; }

        /// <summary>
        /// Passed unchanged in every worker data to the BoWorker; the subclasses give a template
        /// whose {0} takes a list of IDs.
        /// </summary>
        protected abstract string Query { get; }

        /// <summary>
        /// Path relative to the application base directory, read by OriginalBo.
        /// </summary>
        protected abstract string RuleFile { get; }

        protected abstract BoBuilder OnGetBoBuilder();

        // Configurable Api route names (overridable by subclasses)
        protected virtual string PostJobApi => "PostJob";

        // Maximum number of concurrent API calls
        protected virtual int MaximumAPICall { get; } = 3;

        // Max IDs per batch sent to the server.
        protected virtual int MaxIdsPerBatch { get; } = 5000;

        /// <summary>
        /// One builder is shared by all worker data, and WaitOrBuildJob starts it only when it
        /// isn't running, so builds never overlap.
        /// </summary>
        private BoWorker boWorker;

        private BusinessObject originalBo;

        /// <summary>
        /// Number of compare batches still awaited, guarded by batchLocker; it is zero when the
        /// model was sent whole.
        /// </summary>
        private int pendingBatchCount = 0;

        // Backing store for queued API requests
        private ConcurrentQueue<ApiRequest> apiRequest = new ConcurrentQueue<ApiRequest>();

        // Holders for concurrent queues/objects
        private ConcurrentQueue<ApiWorker> apiWorkers = new ConcurrentQueue<ApiWorker>();

        /// <summary>
        /// Worker data waiting for the BoWorker: OnEnqueueWorkerData fills it and WaitOrBuildJob
        /// drains it.
        /// </summary>
        private ConcurrentQueue<BoWorkerData> BoWorkerData = new ConcurrentQueue<BoWorkerData>();

        // Locks for thread synchronization
        private object getApiLocker = new object();
        /// <summary>
        /// Makes the running check and the start of the BoWorker one step, because both compare
        /// callbacks and the BoWorker completion event call WaitOrBuildJob.
        /// </summary>
        private object boWorkerLocker = new object();
        /// <summary>
        /// Guards pendingBatchCount and mergedIdCollection, which every batch callback updates.
        /// </summary>
        private object batchLocker = new object();

        // Accumulates IDs across batches when we query existing IDs in sub-batches.
        private List<TId> mergedIdCollection = new List<TId>();

        // The last batch reply that brought IDs; the merged model copies its header.
        private T mergedHeaderModel;

        // Public configuration properties
        public string CentralRestServerUrl => InitArgument.CentralRestServerUrl;

        public string ConnectionString => InitArgument.DbConnectionString;

        /// <summary>
        /// Set at the start of Run and cleared only by Complete.
        /// </summary>
        public bool IsRunning { get; private set; }

        public DateTime FromDate => InitArgument.FromDate;

        public DateTime ToDate => InitArgument.ToDate;

        public bool SyncAll => InitArgument.SyncAll;

        public bool UpdateExistingData => InitArgument.UpdateExistingData;

        public EntityCheckerReport Report { get; private set; }

        protected virtual string ModelName => TableName.ToUpper();

        /// <summary>
        /// Parsed from RuleFile on first access, then reused for every worker data of this checker.
        /// </summary>
        protected virtual BusinessObject OriginalBo 
        { 
            get 
            {
                if (this.originalBo == null) 
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RuleFile.Replace('\\', Path.DirectorySeparatorChar));

                    this.originalBo = BusinessObject.ProcessRuleFile(path);
                }

                return this.originalBo;
            } 
        }

        /// <summary>
        /// Example with MaxIdsPerBatch 5000 and 12000 local IDs: three batches of 5000, 5000 and
        /// 2000 are queued, but only one request is sent here, and each batch callback sends the
        /// next. A model with 5000 or fewer IDs goes as a single request whose answer reaches
        /// CheckMissingCallback.
        /// </summary>
        public void Run()
        {
            this.IsRunning = true;

            // Create a configured pool of API workers
            for (int i = 0; i < MaximumAPICall; i++)
            {
                // Each worker is reused for many requests and counts as free while its IsRunning
                // is false.
                this.apiWorkers.Enqueue(new ApiWorker(this.CentralRestServerUrl));
            }

            // Load configured StoreID from local DB
            var storeScalar = DataHelpers.ExecuteScalar(this.ConnectionString, "SELECT TOP (1) [StoreID] FROM [dbo].[Configuration]");
            // A missing row or a value that isn't an int gives 0, which ends the run at once
            // through Complete without any compare.
            var storeID = storeScalar as int? ?? 0;
            if (storeID == 0)
            {
                this.Complete();

                return;
            }

            // Build initial checker model, then request missing/compare IDs from server
            T model = this.GetCheckerModel(storeID, FromDate, ToDate, SyncAll);

            this.Report.CheckMissing();

            if (this.SyncAll || this.UpdateExistingData)
            {
                // Full sync or forced update: process the whole local collection without comparing on the server
                this.CheckMissingCallback(model);

                // Returns without WaitOrSendApi because the build phase started by
                // CheckMissingCallback sends its own post requests.
                return;
            }

            // Only the count decides batching, so exactly 5000 IDs still go as one request.
            if (model.IdCollection != null && model.IdCollection.Count > MaxIdsPerBatch)
            {
                List<List<TId>> batches = this.SplitIdCollection(model.IdCollection, this.MaxIdsPerBatch);
                lock (this.batchLocker)
                {
                    // Set before any batch is queued, so an early callback can't see a count of
                    // zero and finish too soon.
                    this.pendingBatchCount = batches.Count;
                    // Reset so that IDs from an earlier Run on this instance aren't merged in.
                    this.mergedIdCollection = new List<TId>();
                }

                foreach (List<TId> batch in batches)
                {
                    // Each batch copies the date range and flags, but carries only its own slice
                    // of IDs.
                    T batchModel = this.CloneCheckerModelWithIds(model, batch);
                    this.apiRequest.Enqueue(new ApiRequest(this.CheckMissingApi, batchModel, CheckMissingBatchCallback));
                }
            }
            else
            {
                lock (this.batchLocker)
                {
                    // Zero marks the unbatched path, where CheckMissingBatchCallback is never
                    // used.
                    this.pendingBatchCount = 0;
                }

                this.apiRequest.Enqueue(new ApiRequest(this.CheckMissingApi, model, CheckMissingCallback));
            }

            // Sends only the first queued request; the rest go out from the callbacks.
            this.WaitOrSendApi();
        }

        /// <summary>
        /// Creates the BoWorker with the subclass builder and hooks its completion event, so each
        /// finished build pulls the next worker data.
        /// </summary>
        protected override void OnInitialize(EntityCheckerInitArgument argument)
        {
            base.OnInitialize(argument);

            this.boWorker = new BoWorker(this.ConnectionString, this.OnGetBoBuilder());

            this.boWorker.RunWorkerCompleted += this.BoWorker_RunWorkerCompleted;

            this.Report = new EntityCheckerReport
            {
                TableName = this.TableName,
                ModelName = this.ModelName,
                FromDate = this.FromDate,
                ToDate = this.ToDate
            };
        }

        /// <summary>
        /// Fills the request header from the run settings, then lets GetExistIds load the local IDs
        /// into IdCollection.
        /// </summary>
        protected virtual T GetCheckerModel(int storeID, DateTime fromDate, DateTime toDate, bool syncAll)
        {
            var checkerModel = new T
            {
                StoreId = storeID,
                FromDate = fromDate,
                ToDate = toDate,
                TableName = this.TableName,
                SyncAll = syncAll
            };

            var result = this.GetExistIds(checkerModel);

            return result;
        }

        /// <summary>
        /// The default leaves the collection empty, so the compare is sent with no IDs; subclasses
        /// that compare by ID override it.
        /// </summary>
        protected virtual T GetExistIds(T model)
        {
            model.IdCollection = new List<TId>();

            return model;
        }

        /// <summary>
        /// Splits a collection into chunks of size `batchSize`.
        /// </summary>
        protected List<List<TId>> SplitIdCollection(List<TId> ids, int batchSize)
        {
            var batches = new List<List<TId>>();
            // Example: 12000 IDs with size 5000 give i = 0, 5000 and 10000, and chunks of 5000,
            // 5000 and 2000; an empty list gives no chunks.
            for (int i = 0; i < ids.Count; i += batchSize)
            {
                batches.Add(ids.Skip(i).Take(batchSize).ToList());
            }

            return batches;
        }

        /// <summary>
        /// Clone the checker model and replace IdCollection for a batch.
        /// </summary>
        protected T CloneCheckerModelWithIds(T original, List<TId> newIds)
        {
            // Any field not listed here keeps its default value in the clone.
            var clone = new T
            {
                StoreId = original.StoreId,
                FromDate = original.FromDate,
                ToDate = original.ToDate,
                TableName = original.TableName,
                SyncAll = original.SyncAll,
                IdCollection = newIds
            };

            return clone;
        }

        /// <summary>
        /// An empty body, a null result and a parse failure each log a line and continue with a
        /// null model, which the base OnCheckMissingCallback treats as nothing to resend.
        /// </summary>
        protected void CheckMissingCallback(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                // Errors while logging are swallowed, so they can't keep the run from going on.
                try
                {
                    this.Report?.AppendLog("CheckMissingCallback: empty or null response received.");
                }
                catch { }

                this.CheckMissingCallback(default(T));

                return;
            }

            try
            {
                T checkerModel = JsonConvert.DeserializeObject<T>(result);
                if (checkerModel == null)
                {
                    try
                    {
                        this.Report?.AppendLog($"CheckMissingCallback: deserialized object is null.");
                    }
                    catch { }

                    this.CheckMissingCallback(default(T));

                    return;
                }

                this.CheckMissingCallback(checkerModel);
            }
            catch (JsonException)
            {
                try
                {
                    this.Report?.AppendLog($"CheckMissingCallback: deserialization failed. Raw response: {result}");
                }
                catch { }

                this.CheckMissingCallback(default(T));

                return;
            }
        }

        /// <summary>
        /// Moves to the build phase when the override queued worker data; otherwise the run ends.
        /// </summary>
        protected void CheckMissingCallback(T checkerModel)
        {
            if (this.OnCheckMissingCallback(checkerModel))
            {
                this.WaitOrBuildJob();
            }
            else
            {
                this.Complete();
            }
        }

        /// <summary>
        /// Handles a batch response by merging returned IDs and starting the next batch or continuing when done.
        /// </summary>
        protected void CheckMissingBatchCallback(string result)
        {
            // Stays null when the body is empty or can't be parsed, but the batch still counts as
            // received below.
            T checkerModel = null;

            if (!string.IsNullOrWhiteSpace(result))
            {
                try
                {
                    checkerModel = JsonConvert.DeserializeObject<T>(result);
                }
                catch (Exception ex)
                {
                    this.Report?.AppendLog($"Batch deserialization failed: {ex.Message}");
                }
            }

            bool allBatchesReceived = false;
            T finalModel = null;

            lock (this.batchLocker)
            {
                if (checkerModel?.IdCollection != null)
                {
                    this.mergedIdCollection.AddRange(checkerModel.IdCollection);
                    this.mergedHeaderModel = checkerModel;
                }

                // Decremented for every response, parsed or not, so a failed batch can't stall the
                // count.
                this.pendingBatchCount--;

                if (this.pendingBatchCount <= 0)
                {
                    // all batches received, prepare final model with merged IDs
                    allBatchesReceived = true;
                    // The merged model copies its header from the last batch that brought IDs; with
                    // no merged IDs finalModel stays null, and the run ends with nothing to resend.
                    if (this.mergedIdCollection.Count > 0)
                    {
                        finalModel = this.CloneCheckerModelWithIds(this.mergedHeaderModel, this.mergedIdCollection);
                    }
                }
            }

            if (allBatchesReceived)
            {
                // Called outside the lock, so building and posting don't hold batchLocker.
                this.CheckMissingCallback(finalModel);
                return;
            }

            // Sends the next queued batch if a worker is free.
            this.WaitOrSendApi();
        }

        /// <summary>
        /// The base version treats the IDs returned by the server as the ones to resend, and wraps
        /// them with the rule file and Query into one worker data.
        /// </summary>
        protected virtual bool OnCheckMissingCallback(T checkerModel)
        {
            if (checkerModel == null || checkerModel.IdCollection == null || checkerModel.IdCollection.Count == 0)
            {
                this.Report.CheckMissingComplete();

                return false;
            }

            var boWorkerData = new TBoWorkerData
            {
                IdCollection = checkerModel.IdCollection,
                OriginalBo = this.OriginalBo,
                Query = Query,
                Callback = this.OnBuildJobCallBack,
                Error = this.OnWorkerError
            };

            this.Report.CheckMissingComplete(boWorkerData);

            this.OnEnqueueWorkerData(boWorkerData);

            return true;
        }

        /// <summary>
        /// Only queues the data; building starts when the caller runs WaitOrBuildJob.
        /// </summary>
        protected virtual void OnEnqueueWorkerData(BoWorkerData boWorkerData)
        {
            this.BoWorkerData.Enqueue(boWorkerData);
        }

        /// <summary>
        /// Does nothing while the BoWorker is busy, because its completion event calls back here
        /// for the next item. An empty queue calls Complete once no post is pending; otherwise the
        /// last post's callback does.
        /// </summary>
        protected void WaitOrBuildJob()
        {
            lock (this.boWorkerLocker)
            {
                if (this.boWorker.IsRunning)
                {
                    return;
                }

                while (this.BoWorkerData.TryDequeue(out BoWorkerData boWorkerData))
                {
                    this.Report.Sync(boWorkerData);
                    this.boWorker.Start(boWorkerData);
                    // If Start leaves the worker idle, the loop tries the next item at once.
                    if (this.boWorker.IsRunning)
                    {
                        return;
                    }
                }

                if (this.CheckComplete())
                {
                    this.Complete();
                }
            }
        }

        /// <summary>
        /// Called with each built business object: it queues the object for PostJobApi, keeps
        /// entityCount for the report, and sends the request if a worker is free.
        /// </summary>
        protected void OnBuildJobCallBack(int entityCount, string businessObject)
        {
            this.apiRequest.Enqueue(new ApiRequest(this.PostJobApi, businessObject, message =>
            {
                this.PostJobCallBack(entityCount, message);
            }));

            this.WaitOrSendApi();
        }

        protected void OnWorkerError(Exception ex)
        {
            this.Report.AppendLog(ex.ToString());
        }

        /// <summary>
        /// Records the post result, then either ends the run or sends the next queued request.
        /// </summary>
        protected void PostJobCallBack(int entityCount, string message)
        {
            this.Report.PostjobComplete(entityCount, message);

            if (this.CheckComplete())
            {
                this.Complete();

                return;
            }

            this.WaitOrSendApi();
        }

        /// <summary>
        /// True only when the BoWorker isn't busy, no request is waiting and every ApiWorker is
        /// idle.
        /// </summary>
        private bool CheckComplete() 
        {
            if (!this.boWorker.IsBusy
                && this.apiRequest.Count == 0
                && this.apiWorkers.All(o => !o.IsRunning))
            {
                return true;
            }

            return false;
        }

        private void Complete()
        {
            this.Report.Complete();

            this.IsRunning = false;
        }

        /// <summary>
        /// Sends at most one request per call, under getApiLocker, so two callers can't give
        /// requests to the same free worker. When every worker is busy or nothing is queued, it
        /// returns and the request waits for the next caller.
        /// </summary>
        private void WaitOrSendApi()
        {
            lock (this.getApiLocker)
            {
                var apiWorker = this.GetFreeApiWorker();
                if (apiWorker == null)
                {
                    return;
                }

                if (!this.apiRequest.TryDequeue(out ApiRequest request))
                {
                    return;
                }

                apiWorker.SendRequest(request);
            }
        }

        private ApiWorker GetFreeApiWorker() 
        {
            // Returns the first idle worker in queue order; the queue is only enumerated and never
            // dequeued, so the pool stays the same size.
            return this.apiWorkers.FirstOrDefault(o => !o.IsRunning);
        }

        /// <summary>
        /// Raised after each BoWorker job and chains to the next queued worker data.
        /// </summary>
        private void BoWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.WaitOrBuildJob();
        }
    }
}
