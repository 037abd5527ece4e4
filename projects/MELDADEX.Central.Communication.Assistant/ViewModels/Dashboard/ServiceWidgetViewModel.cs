/*
 * Dashboard widget that shows the hosting status of the Hub sub-service and offers Start and Stop
 * commands for the Flash service. The status is refreshed on the UI thread when the view loads and
 * on every dashboard data push, and each refresh re-evaluates whether Start or Stop is enabled.
 * Both commands run their work through BusyIndicator.StartAsync, refuse to start while it is
 * already busy, and then call the matching Dashboard notification.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.UI.Controls;
using MELDADEX.Framework.UI.Helpers;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard
{
    public class ServiceWidgetViewModel : DashboardWidgetViewModel
    {
        /// <summary>
        /// Created lazily on first read of the matching property and reused afterwards.
        /// </summary>
        private MELDADEX.Framework.UI.UICommand startServicesCommand;
        private MELDADEX.Framework.UI.UICommand stopServicesCommand;

        /// <summary>
        /// Last known Hub status; the commands' CanExecute checks read it.
        /// </summary>
        private ServiceControllerStatus serviceStatus;

        #region Constructors

        public ServiceWidgetViewModel()
        {
           
        }

        #endregion

        #region Properties

        public MELDADEX.Framework.UI.UICommand StartServicesCommand
        {
            get
            {
                if (this.startServicesCommand == null)
                {
                    this.startServicesCommand = new MELDADEX.Framework.UI.UICommand(this.ExecuteStartServicesCommand, this.CanExecuteStartServicesCommand);
                }

                return this.startServicesCommand;
            }
        }

        public MELDADEX.Framework.UI.UICommand StopServicesCommand
        {
            get
            {
                if (this.stopServicesCommand == null)
                {
                    this.stopServicesCommand = new MELDADEX.Framework.UI.UICommand(this.ExecuteStopServicesCommand, this.CanExecuteStopServicesCommand);
                }

                return this.stopServicesCommand;
            }
        }

        public ServiceControllerStatus ServiceStatus
        {
            get => this.serviceStatus;
            // Raises PropertyChanged only when the status actually changes.
            set
            {
                if (this.serviceStatus != value)
                {
                    this.serviceStatus = value;
                    this.OnPropertyChanged(nameof(this.ServiceStatus));
                }
            }
        }

        #endregion

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            UpdateServiceStatus();
        }

        protected override System.Threading.Tasks.Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
        {
            UpdateServiceStatus();

            return base.OnNotifyDataChanged(dashboardData);
        }

        private void UpdateServiceStatus()
        {
            ThreadHelper.RunInMainThread(() =>
            {
                // Requests fresh statuses, then reads whatever SubServiceStatuses holds; only the
                // first Hub-type entry counts.
                AssistantContext.RequestSubServiceHostingStatus();
                var service = AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEXFlashServiceType.Hub);
                // With no Hub entry the status falls back to Stopped, which enables Start and
                // disables Stop.
                this.ServiceStatus = service?.HostingStatus ?? ServiceControllerStatus.Stopped;

                // Both commands are told to re-query CanExecute so bound controls follow the new
                // status.
                this.StartServicesCommand.NotifyCanExecuteChanged();
                this.StopServicesCommand.NotifyCanExecuteChanged();
            });
        }

        #region StartService Command

        private bool CanExecuteStartServicesCommand(object arg)
        {
            // Start is enabled only in the exact Stopped state; pending states such as
            // StartPending or StopPending disable both commands.
            if (this.ServiceStatus == ServiceControllerStatus.Stopped)
                return true;

            return false;
        }

        private void ExecuteStartServicesCommand(object arg)
        {
            // Returns at once if another busy operation is in progress, so clicks cannot overlap.
            if (BusyIndicator.Instance.IsBusy)
                return;

            BusyIndicator.StartAsync(
            () =>
            {
                try
                {
                    // Only the service named by Config.ServiceName is started here, then the
                    // status is refreshed.
                    MELDADEX.Framework.Helpers.ServiceHelper.StartService(AssistantContext.Config.ServiceName);

                    UpdateServiceStatus();

                    //Added Sleep 5 Seconds, since we are starting the sub service also after this.
                    Thread.Sleep(5000);
                }
                catch (Exception exception)
                {
                    // The full exception text, not just its message, goes into the error box; a
                    // failure from StartService skips the refresh and the sleep.
                    System.Windows.MessageBox.Show($"Failed to Start the service: {exception}\nPlease check the services log or system event viewer for more details.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            },
            () =>
            {
                // Runs as the second delegate given to StartAsync, which also receives the
                // Strings.StartServices text.
                this.Dashboard.OnStartService();
            }
            , Strings.StartServices);
        }

        #endregion

        #region StopService Command

        private bool CanExecuteStopServicesCommand(object arg)
        {
            switch(this.ServiceStatus)
            {
                // Stop is enabled for running, paused and the pause or continue pending states;
                // Stopped, StartPending and StopPending disable it.
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.Paused:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.ContinuePending:
                    return true;
                default:
                    return false;
            }
        }

        private void ExecuteStopServicesCommand(object arg)
        {
            if (BusyIndicator.Instance.IsBusy)
                return;

            BusyIndicator.StartAsync(
            () =>
            {
                // One try covers the whole sequence, so the first failing stop skips every later
                // stop and the status refresh, leaving those services as they were.
                try
                {
                    // Stops every input gateway, output gateway and BoProcessors entry, then the
                    // custom service, and the service named by Config.ServiceName last.
                    foreach (var inputGateway in AssistantContext.Config.InputGateways)
                    {
                        MELDADEX.Framework.Helpers.ServiceHelper.StopService(inputGateway.ServiceName);
                    }
                    foreach (var outputGateway in AssistantContext.Config.OutputGateways)
                    {
                        MELDADEX.Framework.Helpers.ServiceHelper.StopService(outputGateway.ServiceName);
                    }
                    foreach (var boProcessor in AssistantContext.Config.BoProcessors)
                    {
                        MELDADEX.Framework.Helpers.ServiceHelper.StopService(boProcessor.ServiceName);
                    }
                    MELDADEX.Framework.Helpers.ServiceHelper.StopService(AssistantContext.Config.CustomService.ServiceName);
                    MELDADEX.Framework.Helpers.ServiceHelper.StopService(AssistantContext.Config.ServiceName);
                    UpdateServiceStatus();
                }
                catch (Exception exception)
                {
                    System.Windows.MessageBox.Show($"Failed to Stop the service: {exception}\nPlease check the services log or system event viewer for more details.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            },
            () =>
            {
                // Dashboard.OnStopService is the second delegate, mirroring the Start command.
                this.Dashboard.OnStopService();
            }
            , Strings.StopServices);
        }
        #endregion
    }
}
