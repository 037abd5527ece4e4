/*
 * Polls a Windows service's registration, configuration and status, and exposes the result as
 * bindable state for a WPF view. Loading the view runs one check immediately, then starts a
 * repeating ten-second timer. Each check writes IsServiceInstalled and HeartBeat, which raise
 * change notifications and an event. The start and stop commands pause that timer while they drive
 * ServiceController and restart it afterwards. When the licence disappears, the stop command runs
 * without any user action.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Framework.UI;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantServicesViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantServicesViewModel
    {
        /// <summary>
        /// Backing field for Instance; every constructor call overwrites it, so the most recently
        /// built view model wins.
        /// </summary>
        private static MELDEZOAssistantServicesViewModel instance;
        private UICommand startServicesCommand;
        private UICommand stopServicesCommand;
        /// <summary>
        /// Created by LoadServerHeartBeat; both commands stop and restart it, so they expect the
        /// view to have loaded first.
        /// </summary>
        private Timer _timerCheckServiceBeat;
        private bool _isServiceNotInstalled;
        private int _heartBeat;
        private bool _isServiceInstalled;
        /// <summary>
        /// Raised by the HeartBeat setter with the new integer value boxed as the sender, not the
        /// view model.
        /// </summary>
        public event EventHandler OnServiceHearBeatChange = null;

        /// <summary>
        /// Registers itself as the shared instance, so code that reads Instance sees the same
        /// object the view binds to.
        /// </summary>
        public MELDEZOAssistantServicesViewModel()
        {
            Instance = this;
        }

        /// <summary>
        /// Lazily creates a view model on first read if none has been constructed yet.
        /// </summary>
        public static MELDEZOAssistantServicesViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MELDEZOAssistantServicesViewModel();
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        public bool IsServiceNotInstalled
        {
            get
            {
                return _isServiceNotInstalled;
            }

            set
            {
                if (_isServiceNotInstalled == value) return;
                _isServiceNotInstalled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Encodes the last polled status: 1 running or resuming, 0 stopped, -1 paused, -2 any
        /// start, stop or pause in progress.
        /// </summary>
        public int HeartBeat
        {
            get { return _heartBeat; }
            set
            {
                // Equal values return early, so notifications and the event fire only when the
                // code changes, not on every poll.
                if (_heartBeat == value) return;
                _heartBeat = value;
                OnPropertyChanged();
                // IsServiceRunning is derived from this value, so the view must be told to re-read
                // it as well.
                OnPropertyChanged(nameof(IsServiceRunning));
                if(Instance.OnServiceHearBeatChange != null)
                {
                    Instance.OnServiceHearBeatChange.Invoke(_heartBeat, new EventArgs());
                }
            }
        }

        /// <summary>
        /// True only for code 1, so a paused or pending service counts as not running.
        /// </summary>
        public bool IsServiceRunning => HeartBeat == 1;

        public bool IsServiceInstalled
        {
            get { return _isServiceInstalled; }
            set
            {
                _isServiceInstalled = value;
                OnPropertyChanged();
            }
        }

        public UICommand StartServicesCommand
        {
            get
            {
                if (startServicesCommand == null)
                {
                    startServicesCommand = new UICommand(ExecuteStartServicesCommand);
                }
                return startServicesCommand;
            }
        }

        public UICommand StopServicesCommand
        {
            get
            {
                if (stopServicesCommand == null)
                {
                    stopServicesCommand = new UICommand(ExecuteStopServicesCommand);
                }
                return stopServicesCommand;
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            LoadServerHeartBeat();
        }

        public void LoadServerHeartBeat()
        {
            // Runs one check synchronously before the first timer tick, so the view shows a state
            // straight away rather than after ten seconds.
            TimerCheckServiceBeat_Elapsed(this, null);
            _timerCheckServiceBeat = new Timer(10000);
            _timerCheckServiceBeat.Elapsed += TimerCheckServiceBeat_Elapsed;
            _timerCheckServiceBeat.AutoReset = true;
            _timerCheckServiceBeat.Start();
        }


        private void ExecuteStartServicesCommand(object arg)
        {
            if (!IsServiceInstalled)
            {
                MessageBox.Show("Failed to Start the service because this service is not installed yet.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (IsBusy)
            {
                return;
            }
            ServiceController controller = null;
            try
            {
                controller = new ServiceController(FlashHubConfig.ServiceName);

                // A running or paused service is left alone; Start would throw for either state.
                if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.Paused)
                {
                    return;
                }

                IsBusy = true;

                // Pauses polling so a tick cannot overwrite HeartBeat while the service is
                // changing state.
                _timerCheckServiceBeat.Stop();

                controller.Start();
                // Blocks for up to 60 seconds; if Running is not reached, a timeout exception is
                // thrown and lands in the catch below.
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to Start the service: " + ex.ToString() + "\nPlease check the services log or system event viewer for more details.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                controller?.Dispose();
                IsBusy = false;
                _timerCheckServiceBeat.Start();
            }
        }

        private void ExecuteStopServicesCommand(object arg)
        {
            if (!IsServiceInstalled)
            {
                MessageBox.Show("Failed to Stop the service because this service is not installed yet.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;

                _timerCheckServiceBeat.Stop();

                // The main service is stopped first; the dependent services follow only for the
                // IHUB service type.
                StopService(FlashHubConfig.ServiceName);
                if(FlashHubConfig.ServiceType == MELDADEX.Communication.Flash.Enums.MELDADEXFlashServiceType.Hub)
                {
                    // Order is input gateways, output gateways, processors, then the custom
                    // service; an exception from any stop skips all the services after it.
                    foreach (var config in FlashHubConfig.InputGateways)
                    {
                        StopService(config.ServiceName);
                    }
                    foreach (var config in FlashHubConfig.OutputGateways)
                    {
                        StopService(config.ServiceName);
                    }
                    foreach (var config in FlashHubConfig.BoProcessors)
                    {
                        StopService(config.ServiceName);
                    }
                    StopService(FlashHubConfig.CustomService.ServiceName);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to Stop the service: " + ex.ToString() + "\nPlease check the services log or system event viewer for more details.", "MELDADEX Flash Service", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsBusy = false;
                _timerCheckServiceBeat.Start();
            }
        }
        /// <summary>
        /// Acts only on a running or paused service, so stopped or pending services are passed over
        /// without error.
        /// </summary>
        private void StopService(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.Paused)
                {
                    controller.Stop();
                    // A service still not stopped after ten seconds makes this throw, which aborts the
                    // caller's remaining stops.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                }
            }
        }

        private void TimerCheckServiceBeat_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Matches the exact service name among all registered services; null means the service
            // is not registered at all.
            ServiceController controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == FlashHubConfig.ServiceName);
            if (controller == null)
            {
                IsServiceInstalled = false;
                // HeartBeat keeps its previous value when the service is missing.
                return;
            }
            try
            {

                // Here "installed" also requires both a non-blank database connection string and a
                // non-blank URL, so a registered but unconfigured service reads as not installed.
                IsServiceInstalled = !string.IsNullOrWhiteSpace(FlashHubConfig.MainDatabaseConnectionString) && !string.IsNullOrWhiteSpace(FlashHubConfig.FullUrl);
            }
            catch(Exception)
            {
                // If reading the configuration fails, the check ends and HeartBeat stays as it
                // was.
                return;
            }

            ServiceController serviceController = new ServiceController(FlashHubConfig.ServiceName);
            // Timer ticks arrive on a pool thread, so the status is read and HeartBeat set on the
            // UI dispatcher; Invoke blocks the tick until that finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    switch (serviceController.Status)
                    {
                        case ServiceControllerStatus.ContinuePending:
                            HeartBeat = 1;
                            break;
                        case ServiceControllerStatus.Paused:
                            HeartBeat = -1;
                            break;
                        case ServiceControllerStatus.PausePending:
                            HeartBeat = -2;
                            break;
                        case ServiceControllerStatus.Running:
                            HeartBeat = 1;
                            break;
                        case ServiceControllerStatus.StartPending:
                            HeartBeat = -2;
                            break;
                        case ServiceControllerStatus.Stopped:
                            HeartBeat = 0;
                            break;
                        case ServiceControllerStatus.StopPending:
                            HeartBeat = -2;
                            break;
                    }
                    IsServiceNotInstalled = false;
                }
                catch (Exception)
                {
                    // Reading Status throws when the service cannot be queried, for example if it
                    // is removed between the lookup and this read.
                    IsServiceNotInstalled = true;
                }

            });
            serviceController.Dispose();
        }

        protected override void OnLicenseChanged(EventArgs args)
        {
            base.OnLicenseChanged(args);
            // Only a missing licence triggers the stop, passing null because the stop command does
            // not use its argument.
            if (License.GetLicense() == null)
            {
                ExecuteStopServicesCommand(null);
            }
        }
    }
}
