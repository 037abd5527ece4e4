/*
 * Dashboard widget that turns each pushed data package into four job counts: total pending,
 * incoming, outgoing and failed. How incoming and outgoing split depends on whether the
 * assistant's current destination is Central or a store. Each path ends in the base
 * OnNotifyDataChanged.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard
{
    public class JobsWidgetViewModel : DashboardWidgetViewModel
    {
        private int pendingJobs;
        private int outGoingJobs;
        private int incommingJobs;
        private int failedJobs;

        public int PendingJobs
        {
            get => this.pendingJobs;
            set => this.SetProperty(ref this.pendingJobs, value, nameof(this.PendingJobs));
        }

        public int FailedJobs
        {
            get => this.failedJobs;
            set => this.SetProperty(ref this.failedJobs, value, nameof(this.FailedJobs));
        }

        public int IncommingJobs
        {
            get => this.incommingJobs;
            set => this.SetProperty(ref this.incommingJobs, value, nameof(this.IncommingJobs));
        }

        public int OutGoingJobs
        {
            get => this.outGoingJobs;
            set => this.SetProperty(ref this.outGoingJobs, value, nameof(this.OutGoingJobs));
        }

        protected override Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
        {
            // When the service is not running or no package arrived, the counts keep their
            // previous values.
            if(!IsServiceRunning)
                 return base.OnNotifyDataChanged(dashboardData);

            if (dashboardData is null)
                return base.OnNotifyDataChanged(dashboardData);

            if (AssistantContext.CurrentDestination == Destination.Central)
            {
                // Any exception inside the block is swallowed, so properties set before it keep
                // their new values and the rest keep old ones.
                try {
                    var p = dashboardData.PendingJobsCount.ToList();
                    var f = dashboardData.FailedJobsCount.ToList();

                    this.PendingJobs =  p.Sum(x => x.Value);

                    // Central view: incoming sums entries keyed by the destination parsed from "0"
                    // and outgoing is the remainder; 3 under that key and 4 elsewhere give Pending
                    // 7, Incoming 3, Outgoing 4.
                    this.IncommingJobs = p.Where(x => x.Key == Destination.FromString(Destination.FromString("0").ToString())).Sum(x => x.Value);

                    this.OutGoingJobs = this.PendingJobs - this.IncommingJobs;

                    this.FailedJobs =  f.Sum(x => x.Value);
                }
                catch {}

                return base.OnNotifyDataChanged(dashboardData);
            }


            try
            {
                var storeId = AssistantContext.CurrentDestination.StoreID;
                var p = dashboardData.PendingJobsCount.ToList();
                var f = dashboardData.FailedJobsCount.ToList();
                
                this.PendingJobs =  p.Sum(x => x.Value);

                // Store view: incoming counts only this store's ID and outgoing only the "0" key,
                // so other keys add to Pending alone; 2, 5 and 1 elsewhere give 8, 2 and 5.
                this.IncommingJobs = p.Where(x => x.Key == Destination.FromString(storeId.ToString())).Sum(x => x.Value);

                this.OutGoingJobs = p.Where(x => x.Key == Destination.FromString(Destination.FromString("0").ToString())).Sum(x => x.Value);

                this.FailedJobs =  f.Sum(x => x.Value);
            }
            catch {}

            return base.OnNotifyDataChanged(dashboardData);
        }
    }
}
