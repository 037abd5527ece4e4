/*
 * Fetches a dashboard data package from the hub's HTTP API on background workers and pushes it to
 * the widget view models that are loaded into the dashboard. The mode depends on IsClientApp. In
 * client mode, a one-shot timer retries the full dashboard fetch until a non-null result arrives.
 * Otherwise, a one-shot timer drives a store-status fetch whose completion updates hub statuses in
 * AssistantContext, re-notifies the widgets and restarts the timer, which forms a polling loop.
 * UpdateOverseaHubStatuses merges job counts or state fields between fetched packages and the
 * cached dashboardData. Both fetches query the API only when the hub sub-service reports Running.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Central.Communication.Assistant.Views.Dashboard;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Timers;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantDashboardV2ViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantDashboardViewModel
    {
        /// <summary>
        /// AutoReset is false in both modes, so each Start gives exactly one Elapsed, and every
        /// further tick needs an explicit Start.
        /// </summary>
        private readonly Timer refreshDashboardTimer;
        private readonly BackgroundWorker dashboardApiWorker;
        /// <summary>
        /// Created only when IsClientApp is false, so it stays null in client mode; every use sits
        /// behind that check or in the non-client timer handler.
        /// </summary>
        private readonly BackgroundWorker storeStatusApiWorker;
        /// <summary>
        /// Filled by LoadWidget; NotifyDataToWidget broadcasts each new or cleared package to every
        /// entry.
        /// </summary>
        private readonly List<IDashboardWidgetViewModel> widgetViewModels = new List<IDashboardWidgetViewModel>();

        /// <summary>
        /// The last completed dashboard result, or null when there is none yet or it was cleared;
        /// store-status results are merged into its statuses.
        /// </summary>
        private MELDEZODashboardDataPackage dashboardData;
        private UICommand refreshCommand;

        public MELDEZOAssistantDashboardV2ViewModel()
        {
            dashboardApiWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            dashboardApiWorker.DoWork += DashboardApiWorker_DoWork;
            dashboardApiWorker.RunWorkerCompleted += DashboardApiWorker_RunWorkerCompleted;
            // Non-client: the timer runs the store-status worker, and that worker's completion
            // restarts the timer. Client: the timer reruns the full dashboard fetch, and the
            // completion handler restarts it only while results come back null.
            if (!IsClientApp)
            {
                storeStatusApiWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                storeStatusApiWorker.DoWork += StoreStatusApiWorker_DoWork;
                storeStatusApiWorker.RunWorkerCompleted += StoreStatusApiWorker_RunWorkerCompleted;

                refreshDashboardTimer = new Timer(AssistantContext.DashboardRefreshInterval);
                refreshDashboardTimer.Elapsed += RefreshStoreStatusTimer_Elapsed;
                refreshDashboardTimer.AutoReset = false;
            }
            else
            {
                refreshDashboardTimer = new Timer(AssistantContext.DashboardRefreshInterval);
                refreshDashboardTimer.Elapsed += RefreshDashboardTimer_Elapsed;
                refreshDashboardTimer.AutoReset = false;
            }
        }

        public UICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new UICommand(ExecuteRefreshCommand);
                }

                return refreshCommand;
            }
        }

        private void ExecuteRefreshCommand(object obj)
        {
            // RunWorkerAsync throws InvalidOperationException on a busy worker, so a refresh that
            // is already in progress swallows repeated clicks.
            if (dashboardApiWorker.IsBusy)
            {
                return;
            }

            BusyIndicator.StartAsync(dashboardApiWorker, "Retrieving Dashboard. Please wait...");
        }
        public void ReloadDashboardData()
        {
            ReloadDashboardData(false);
        }

        /// <summary>
        /// showIndicator chooses between running the worker through BusyIndicator with a message
        /// and running it silently.
        /// </summary>
        public void ReloadDashboardData(bool showIndicator)
        {
            if (dashboardApiWorker.IsBusy)
            {
                return;
            }

            if (showIndicator)
            {
                BusyIndicator.StartAsync(dashboardApiWorker, "Retrieving Dashboard. Please wait...");
            }
            else
            {
                dashboardApiWorker.RunWorkerAsync();
            }
        }
        public void OnStartService()
        {
            ReloadDashboardData(true);

            if (!IsClientApp)
            {
                refreshDashboardTimer.Start();
            }
        }

        /// <summary>
        /// Reuses the unload path to cancel the workers and stop the timer, then sends null to the
        /// widgets so they drop their data.
        /// </summary>
        public void OnStopService()
        {
            OnViewUnloaded();

            //Clear Dashboard
            dashboardData = null;
            NotifyDataToWidget(null);
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            ReloadDashboardData();

            // Widgets are created only on the first load; doing it on every load would add
            // duplicate entries to widgetViewModels.
            if (IsFirstLoad())
            {
                LoadWidgets();
            }

            if (!IsClientApp)
            {
                refreshDashboardTimer.Start();
            }
        }

        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();

            // CancelAsync only sets CancellationPending. The DoWork handlers here do not check it,
            // so a fetch in progress still completes, but the store-status completion sees the
            // flag and does not restart the timer.
            dashboardApiWorker.CancelAsync();
            if (!IsClientApp)
            {
                refreshDashboardTimer.Stop();
                storeStatusApiWorker.CancelAsync();
            }
        }

        protected virtual void LoadWidgets()
        {
            LoadWidget<ServiceWidgetView>();
            LoadWidget<SubServicesWidgetView>();
        }
        /// <summary>
        /// Resolves the view, activates it, and links its view model back to this dashboard. If the
        /// DataContext is not an IDashboardWidgetViewModel, the cast yields null and the next line
        /// throws.
        /// </summary>
        protected virtual void LoadWidget<T>()
            where T : IDashboardWidgetView
        {
            var widget = ServiceProvider.GetService<T>();
            ViewManager.ActiveView(widget);

            var viewModel = widget.DataContext as IDashboardWidgetViewModel;
            viewModel.Dashboard = this;
            widgetViewModels.Add(viewModel);
        }

        protected virtual void UpdateLocalData()
        {
            UpdateOverseaHubStatuses(dashboardData);
        }
        /// <summary>
        /// Has two paths. When the package carries both job-count collections, the summed counts
        /// are written into that package's own statuses. Otherwise, state, handshake, sync time and
        /// version are copied from the package into the matching entries of the cached
        /// dashboardData, matched by destination.
        /// </summary>
        private void UpdateOverseaHubStatuses(MELDEZODashboardDataPackage dashboardDataPackage)
        {
            if (dashboardDataPackage == null)
            {
                return;
            }

            List<MELDADEXFlashOverseaHubStatus> statuses = dashboardDataPackage.OverseaHubStatuses;
            if (statuses == null)
            {
                return;
            }

            try
            {
                // A lone status for destination 0 is ignored while the current destination has a
                // nonzero StoreID.
                if (statuses.Count == 1 &&
                    statuses.Any(x => x.Destination == 0) &&
                    AssistantContext.CurrentDestination.StoreID != 0)
                {
                    return;
                }

                if (dashboardDataPackage.PendingJobsCount==null || dashboardDataPackage.FailedJobsCount==null)
                {
                    if(dashboardData == null||dashboardData.OverseaHubStatuses == null)
                    {
                        return;
                    }

                    foreach (var status in dashboardData.OverseaHubStatuses)
                    {
                        // The cached status destination is converted through its string form and
                        // Destination.FromString to an int before it is compared with the package
                        // entry.
                        var newInfo = dashboardDataPackage.OverseaHubStatuses.FirstOrDefault(x => x.Destination == (int)Destination.FromString(status.Destination.ToString()));
                        if (newInfo == null)
                        {
                            continue;
                        }
                        status.CurrentState = newInfo.CurrentState;
                        status.LastHandshake = newInfo.LastHandshake;
                        status.LastSync = newInfo.LastSync;
                        status.Version = newInfo.Version;
                    }

                    return;
                }
                // Counts are key/value pairs keyed by destination number. For example, pending
                // {(3,2),(3,5),(4,1)} gives 7 for the status mapping to 3, and a status with no
                // pairs gets 0 because the sum of nothing is 0.
                var incommingJobCount = dashboardDataPackage.PendingJobsCount.ToList();
                var failedJobCount = dashboardDataPackage.FailedJobsCount.ToList();
                foreach (var status in statuses)
                {
                    status.IncomingPendingJobs = incommingJobCount.Where(x => x.Key == (int)Destination.FromString(status.Destination.ToString())).Sum(x => x.Value);
                    status.FailedJobs = failedJobCount.Where(x => x.Key == (int)Destination.FromString(status.Destination.ToString())).Sum(x => x.Value);
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Unlike the client handler, this does not check IsBusy before starting the worker.
        /// </summary>
        private void RefreshStoreStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            storeStatusApiWorker.RunWorkerAsync();
        }
        private void RefreshDashboardTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (dashboardApiWorker.IsBusy)
            {
                return;
            }

            dashboardApiWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Looks up the hub sub-service and refreshes its hosting status, then queries the API only
        /// if the service is Running. Otherwise, or on any exception, e.Result stays null, and the
        /// completion handler treats that as no data. The async fetch is blocked on because DoWork
        /// runs synchronously.
        /// </summary>
        private void DashboardApiWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var hubService = AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEXFlashServiceType.Hub);
                if (hubService == null)
                {
                    return;
                }

                hubService.GetHostingStatus(true);
                if (hubService.HostingStatus != ServiceControllerStatus.Running)
                {
                    return;
                }

                MELDEZODashboardDataPackage returnResult = GetDashboardDataPackage().GetAwaiter().GetResult();
                // A full package normally carries job counts, so this writes the summed counts
                // into returnResult before it is published.
                UpdateOverseaHubStatuses(returnResult);

                e.Result = returnResult;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// In client mode, a null result re-arms the retry timer and a non-null result stops it.
        /// The cached data is then replaced even with null, each status is pushed to
        /// AssistantContext, and the widgets are notified.
        /// </summary>
        private void DashboardApiWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MELDEZODashboardDataPackage resultDashboard = e.Result as MELDEZODashboardDataPackage;
            if (IsClientApp)
            {
                if (resultDashboard != null)
                {
                    refreshDashboardTimer.Stop();
                }
                else if (resultDashboard == null)
                {
                    refreshDashboardTimer.Start();
                }
            }
            dashboardData = resultDashboard;
            if (dashboardData != null)
            {
                foreach (var status in dashboardData.OverseaHubStatuses)
                {
                    AssistantContext.UpdateOverseaHubStatus(status);
                }

            }
            NotifyDataToWidget(dashboardData);
        }

        /// <summary>
        /// Pushes the fetched statuses to AssistantContext. If no dashboard is cached yet, a silent
        /// full reload starts; otherwise the widgets get the cached package, which DoWork may have
        /// merged into. The timer restarts unless cancellation was requested, which keeps the poll
        /// loop going.
        /// </summary>
        private void StoreStatusApiWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MELDEZODashboardDataPackage resultStoreStatus = e.Result as MELDEZODashboardDataPackage;
            if (resultStoreStatus != null && resultStoreStatus.OverseaHubStatuses.Any())
            {
                foreach (var status in resultStoreStatus.OverseaHubStatuses)
                {
                    AssistantContext.UpdateOverseaHubStatus(status);
                }
            }

            if (dashboardData == null)
            {
                ReloadDashboardData();
            }
            else
            {
                NotifyDataToWidget(dashboardData);
            }
            if (!storeStatusApiWorker.CancellationPending)
            {
                refreshDashboardTimer.Start();
            }
        }
        private void StoreStatusApiWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var hubService = AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEXFlashServiceType.Hub);
                if (hubService == null)
                {
                    return;
                }

                hubService.GetHostingStatus(true);
                if (hubService.HostingStatus != ServiceControllerStatus.Running)
                {
                    return;
                }

                var result = GetStoreStatusDataPackage().GetAwaiter().GetResult();
                UpdateOverseaHubStatuses(result);

                e.Result = result;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Starts NotifyDataChanged on every widget and blocks the calling thread until all finish
        /// or the refresh interval passes, read in milliseconds (an interval of 30000 waits up to
        /// 30 s).
        /// </summary>
        private void NotifyDataToWidget(MELDEZODashboardDataPackage dashboardData)
        {
            Task.WaitAll(widgetViewModels.Select(o => o.NotifyDataChanged(dashboardData)).ToArray(), TimeSpan.FromMilliseconds(AssistantContext.DashboardRefreshInterval));
        }
        /// <summary>
        /// Calls the dashboard endpoint on the first configured input gateway; any exception
        /// becomes a null result.
        /// </summary>
        private async Task<MELDEZODashboardDataPackage> GetDashboardDataPackage()
        {
            try
            {
                var result = await ApiConsumerHelper.QueryApi<MELDEZODashboardDataPackage>($"{FlashHubConfig.InputGateways[0].FullUrl}/api/extension/dashboard/dashboard");
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Same pattern as the dashboard fetch, against the storestatus endpoint.
        /// </summary>
        private async Task<MELDEZODashboardDataPackage> GetStoreStatusDataPackage()
        {
            try
            {
                var result = await ApiConsumerHelper.QueryApi<MELDEZODashboardDataPackage>($"{FlashHubConfig.InputGateways[0].FullUrl}/api/extension/dashboard/storestatus");
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
