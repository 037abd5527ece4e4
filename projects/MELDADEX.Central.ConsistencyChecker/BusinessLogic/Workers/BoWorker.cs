/*
 * Runs a BoBuilder's DoWork against one connection string on a background thread, one job at a
 * time. Start ignores the call when a job is already running, when the data is null or when the
 * builder's ValidateData rejects it. Otherwise it sets IsRunning and passes the data to the worker
 * as its argument. IsRunning clears again on completion.
 */
using System.ComponentModel;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers
{
    public class BoWorker : BackgroundWorker
    {
        public BoWorker(string connectionString, BoBuilder boBuilder)
        {
            this.WorkerReportsProgress = true;
            this.ConnectionString = connectionString;
            this.BoBuilder = boBuilder;
        }

        public string ConnectionString { get; }
        
        public bool IsRunning { get; protected set; }

        protected BoBuilder BoBuilder { get; }

        public void Start(BoWorkerData workerData)
        {
            if(this.IsRunning || workerData == null)
            {
                return;
            }

            if (!this.BoBuilder.ValidateData(workerData))
            {
                return;
            }

            this.IsRunning = true;
            this.RunWorkerAsync(workerData);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // e.Argument is the BoWorkerData that Start passed to RunWorkerAsync.
            this.BoBuilder.DoWork(this.ConnectionString, e.Argument);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            this.IsRunning = false;
            base.OnRunWorkerCompleted(e);
        }


    }
}
