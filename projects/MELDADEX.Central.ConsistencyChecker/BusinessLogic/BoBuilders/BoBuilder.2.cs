/*
 * Turns lists of record IDs into JSON jobs for the central server. The non-generic BoBuilder
 * exposes ValidateData and DoWork, which forward to abstract hooks, and BoBuilder<T, TId>
 * implements those hooks for one kind of worker data and ID type. DoWork opens one SQL connection
 * and generator. For each ID it formats the worker's query, generates JSON from a clone of
 * OriginalBo, and passes non-blank results to the worker's Callback. Any exception goes to its
 * Error delegate.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Framework.Structural;
using System;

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
        where T : BoWorkerData<TId>
    {

        protected override void OnDoWork(string connectionString, object parameter)
        {
            // A parameter of another type, or null, is dropped without calling Callback or Error.
            T workerData = parameter as T;
            if (workerData == null)
            {
                return;
            }

            try
            {
                // One connection and generator serve every ID, and an exception on any ID ends the
                // loop, so the IDs after it get no callback.
                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var generator = new MELDADEX.Communication.Core.Generators.SqlBOGenerator(conn))
                    {
                        foreach (var id in workerData.IdCollection)
                        {
                            var json = this.OnGenerateJson(generator, workerData, id);
                            // Blank or whitespace JSON is treated as nothing to send.
                            if (string.IsNullOrWhiteSpace(json)) { continue; }
                            this.OnCallback(workerData, id, json);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                this.OnError(workerData, ex);
            }
        }

        protected virtual string OnGenerateJson(MELDADEX.Communication.Core.Generators.SqlBOGenerator generator, T workerData, TId id)
        {

            string query = this.OnBuildQuery(workerData, id);
            var newInstance = (MELDADEX.Communication.Core.Models.BusinessObject)workerData.OriginalBo.Clone();
            return generator.GenerateJson(newInstance, MELDADEX.Communication.Core.Models.Enums.JobOperation.SelectPush, MELDADEX.Communication.Core.Models.Destination.Central, query);

        }

        protected override bool OnValidateData(BoWorkerData workerData)
        {


            if (workerData == null) { return false; }
            if (!(workerData is T)) { return false; }

            return true;
        }

        /// <summary>
        /// Fills the {0} placeholder in Query with the ID; for example "... WHERE [ID] ='{0}'" with
        /// 42 gives "... WHERE [ID] ='42'".
        /// </summary>
        protected string OnBuildQuery(T workerData, TId id)
        {
            string query = string.Format(workerData.Query, id);
            return query;
        }

        protected virtual void OnCallback(T workerData, TId id, string result)
        {
            if (workerData.Callback != null) { workerData.Callback.Invoke(id, result); }
        }

        protected virtual void OnError(T workerData, Exception ex)
        {
            if (workerData.Error != null) { workerData.Error.Invoke(ex); }
        }
    }

    /// <summary>
    /// Integer-ID builder returned by TransactionEntityChecker and subclassed for batch and
    /// purchase-order jobs.
    /// </summary>
    public class NumberBoBuilder : BoBuilder<NumberBoWorkerData, int>
    { }
}
