/*
 * Turns a list of record IDs into JSON business objects for full data sync to central, 50 IDs at a
 * time. The non-generic base lets callers validate and run any builder through one untyped entry
 * point. The generic layer casts the parameter to its worker data and opens one connection and
 * generator for the whole run. For each batch it builds a row query, clones the worker's business
 * object and passes non-empty JSON with the batch size to the worker's callback. Any exception
 * stops the run and goes to the worker's error action.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public abstract class BoBuilder
    {
        protected abstract bool OnValidateData(BoWorkerData workerData);

        protected abstract void OnDoWork(string connectionString, object parameter);

        public bool ValidateData(BoWorkerData workerData)
        {
            return this.OnValidateData(workerData);
        }

        public void DoWork(string connectionString, object parameter)
        {
            this.OnDoWork(connectionString, parameter);
        }
    }

    public abstract class BoBuilder<T, TId> : BoBuilder
        where T: BoWorkerData<TId>
    {
        protected override void OnDoWork(string connectionString, object parameter)
        {
            OnDoWorkByBuilder(connectionString, parameter);
        }

        protected virtual void OnDoWorkByBuilder(string connectionString, object parameter)
        {
            // A parameter of another worker type is dropped without error, and ValidateData lets
            // callers reject it first.
            var workerData = parameter as T;
            if (workerData == null)
            {
                return;
            }

            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    var batchSize = 50;
                    using (var generator = new SqlBOGenerator(conn))
                    {
                        var index = 0;
                        // For example, 120 IDs give batches of 50, 50 and 20. GetRange takes the
                        // smaller of batchSize and the remainder, so the last batch never
                        // overruns.
                        while (index < workerData.IdCollection.Count)
                        {
                            var batch = workerData.IdCollection.GetRange(index, Math.Min(batchSize, workerData.IdCollection.Count - index));

                            // Each batch waits 10 ms, so 120 IDs add at least 30 ms to the run.
                            Thread.Sleep(10);

                            var json = this.OnGenerateJson(generator, workerData, batch);

                            // Blank JSON skips the callback for that batch, but the loop still
                            // moves on.
                            if (!string.IsNullOrWhiteSpace(json))
                            {
                                var entryCount = batch.Count;
                                this.OnCallback(workerData, entryCount, json);
                            }

                            index += batchSize;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Batches already passed to the callback stay reported, and the remaining IDs are
                // not built.
                this.OnError(workerData, ex);
            }
        }

        protected virtual string OnGenerateJson(SqlBOGenerator generator, T workerData, List<TId> ids)
        {
            var query = OnBuildQueryFromList(workerData, ids);

            // Each batch fills its own clone of OriginalBo.
            var newBo = (BusinessObject)workerData.OriginalBo.Clone();

            return generator.GenerateJson(newBo, JobOperation.FullDataSync, Destination.Central, query);
        }

        protected override bool OnValidateData(BoWorkerData workerData)
        {
            if (workerData == null) return false;

            if (!(workerData is T)) return false;

            return true;
        }

        protected string OnBuildQuery(T workerData, TId id)
        {
            return string.Format(workerData.Query, id);
        }

        /// <summary>
        /// Ints are joined bare, e.g. 4,5,6. GUIDs and strings are quoted with inner quotes
        /// doubled, so ab'c becomes 'ab''c'. Any other ID type leaves the list empty, which gives
        /// an IN () query.
        /// </summary>
        protected string OnBuildQueryFromList(T workerData, List<TId> ids)
        {
            var listStr = string.Empty;
            if(typeof(TId) == typeof(int))
            {
                listStr = string.Join(",", ids);
            }
            else if (typeof(TId) == typeof(Guid) || typeof(TId) == typeof(string))
            {
                var tempArray = new List<string>();
                foreach (var id in ids)
                {
                    tempArray.Add($"'{Convert.ToString(id).Replace("'", "''")}'");
                }
                listStr = string.Join(",", tempArray);
            }

            return string.Format(workerData.Query, listStr);
        }

        /// <summary>
        /// A null callback or error action is skipped without raising.
        /// </summary>
        protected virtual void OnCallback(T workerData, int entryCount, string result)
        {
            workerData.Callback?.Invoke(entryCount, result);
        }

        protected virtual void OnError(T workerData, Exception ex)
        {
            workerData.Error?.Invoke(ex);
        }
    }
}
