/*
 * Runs one BoBuilder job at a time on a background thread against a fixed connection string. Start
 * ignores the call while a job is running, when the data is null, or when ValidateData rejects it.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers
{
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
    using System.ComponentModel;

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
            if (this.IsRunning || workerData == null)
            {
                return;
            }

            if (!this.BoBuilder.ValidateData(workerData))
            {
                return;
            }

            // Set before RunWorkerAsync, so a second Start during the job returns early instead of
            // reaching RunWorkerAsync on a busy worker.
            this.IsRunning = true;

            this.RunWorkerAsync(workerData);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            this.BoBuilder.DoWork(this.ConnectionString, e.Argument);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // Cleared before the base raises RunWorkerCompleted, so its handlers already see the
            // worker as free.
            this.IsRunning = false;

            base.OnRunWorkerCompleted(e);
        }
    }
}
