/*
 * Runs the store assistant's startup in a fixed order: optional app name, config validation and
 * initialization, a per-database single-instance mutex, logging, the controller with its window
 * hidden, then the licence check. The window is shown and the exception and exit handlers are
 * attached only after every step has passed. Any failed step shuts the app down. Licence status
 * text is cached in a static field, so the main panel view model can pick up the latest message
 * whenever it registers.
 */
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Framework.MVVM;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.UI.MVVM;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace MELDADEX.Central.Communication.Store.Assistant
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex handle stays open for the whole process and the name
        /// stays taken.
        /// </summary>
        private static Mutex _dbMutex;
        private static MELDADEX.Central.Communication.Store.Assistant.Licensing.LicenseCoordinator _licenseCoordinator;
        private static MELDADEX.Central.Communication.Store.Assistant.ViewModels.MELDEZOStoreAssistantMainPanelViewModel _mainPanelViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The argument after "-c" becomes the app name: "-c StoreA" gives StoreA. This
            // happens before Constants.ConfigFile is read below.
            var configIndex = System.Array.IndexOf(e.Args, "-c");
            if (configIndex >= 0 && configIndex + 1 < e.Args.Length)
            {
                Constants.SetAppName(e.Args[configIndex + 1]);
            }

            // A non-blank result means the config is invalid. The error is shown together with the
            // re-run-wizard message.
            var validationError = MELDEZOStoreConfigManager.Instance.ValidateConfigFile(Constants.ConfigFile);
            if (!string.IsNullOrWhiteSpace(validationError))
            {
                MessageBox.Show(validationError + ". " + MELDADEX.Central.Communication.Resources.Strings.Message_ReRunWizard,
                    MELDADEX.Central.Communication.Resources.Strings.App_Title_CentralClient,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                // Shutdown does not stop this method, so each failure path must return before
                // later startup steps run.
                Application.Current.Shutdown();

                return;
            }

            try
            {
                MELDEZOStoreConfigManager.Instance.Initialize(new MELDADEXFlashConfigManagerInitArgument());
            }
            catch
            {
                // An initialization exception ends the app without any message.
                Application.Current.Shutdown();

                return;
            }

            // A second instance pointed at the same database exits here without a message.
            if (!AcquireDbMutex())
            {
                Application.Current.Shutdown();

                return;
            }

            try
            {
                var argument = new MELDADEXLoggerInitArgument
                {
                    SourceName = "MELDEZO Store Assistant",
                    Folder = Constants.LogFolder,
                    FileName = "MELDEZOStoreAssistant"
                };

                // A logger failure is swallowed, so the app keeps running without logging.
                MELDEZOLogger.Instance.Initialize(argument);
            }
            catch
            {
                // Best effort
            }

            Store.Assistant.Controllers.MELDEZOStoreAssistantController.Instance.Initialize();
            var window = Store.Assistant.Controllers.MELDEZOStoreAssistantController.Instance.Shell as Window ?? Application.Current?.MainWindow;

            // The window stays hidden until the licence check below succeeds.
            window?.Hide();

            // Get StoreID from manager safely
            var managerForLic = MELDEZOStoreController.Instance.ConfigManager;
            // If HubConfig is null, the key falls back to "0". Otherwise it is the store ID as
            // text, for example StoreID 12 gives "12".
            var hub = managerForLic.HubConfig;

            // Build Client DB key
            var dbKey = hub?.Destination.StoreID.ToString() ?? "0";

            // Initialize and validate license using LicenseCoordinator
            _licenseCoordinator = new MELDADEX.Central.Communication.Store.Assistant.Licensing.LicenseCoordinator(
                updateStatus: UpdateLicenseStatus,
                showLicenseDialog: () =>
                {
                    try
                    {
                        // Invoke runs the activation dialog on the UI thread and blocks the
                        // calling thread until the dialog is closed.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            var licenseView = MELDADEX.Framework.MVVM.ServiceProvider.Instance
                                .GetService(typeof(MELDADEX.Central.Communication.Assistant.Views.IRMHCAssistantLicenseView2)) as System.Windows.Controls.UserControl;
                            
                            // If no licence view is registered, the activation prompt is skipped
                            // silently.
                            if (licenseView != null)
                            {
                                // Bound to its view model as the view manager binds the views it puts in a region.
                                MELDADEX.Framework.MVVM.Managers.ViewManager.AttachViewModel((IView)licenseView);
                                var window = new System.Windows.Window
                                {
                                    Content = licenseView,
                                    Title = "License Activation",
                                    Width = 800,
                                    Height = 600,
                                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                                    ResizeMode = System.Windows.ResizeMode.NoResize
                                };
                                window.ShowDialog();
                            }
                        });
                    }
                    catch
                    {
                        // Best effort - don't crash if activation prompt fails
                    }
                },
                storeId: dbKey);

            // The coordinator is initialized before ValidateLicense is called on it.
            _licenseCoordinator.EnsureInitialized();

            // A failed validation shuts down the app before the window is ever shown.
            if (!_licenseCoordinator.ValidateLicense())
            {
                Application.Current.Shutdown();
                return;
            }

            window?.Show();

            // These handlers are attached only after startup succeeds, so exceptions thrown
            // earlier do not reach them.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            this.Exit += App_Exit;
        }

        /// <summary>
        /// Holds the latest licence status message. An empty string means none has arrived yet.
        /// </summary>
        private static string _lastLicenseStatus = string.Empty;

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the app alive. Only exceptions whose text
            // contains the flash context error string close it, after the message box.
            e.Handled = true;
            if (e.Exception.ToString().Contains("MELDADEX Store Flash Context Error"))
            {
                MessageBox.Show("Error occurs:" + e.Exception.ToString(),
                    MELDADEX.Central.Communication.Resources.Strings.App_Title_CentralClient,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                Application.Current.Shutdown();
            }
            else
            {
                MessageBox.Show("Error occurs:" + e.Exception.ToString(),
                    "MELDADEX.Central.Communication.Store.Assistant",
                    MessageBoxButton.OK);
            }
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // The coordinator is null if startup ended before it was created. Any exception
                // from the grace update is swallowed.
                _licenseCoordinator?.UpdateGraceOnExitSafe();
            }
            catch
            {
                // Best effort
            }
        }

        /// <summary>
        /// Called from the main panel view model's constructor. A status that arrived before the
        /// view model existed is replayed at once.
        /// </summary>
        public static void SetMainPanelViewModel(MELDADEX.Central.Communication.Store.Assistant.ViewModels.MELDEZOStoreAssistantMainPanelViewModel viewModel)
        {
            _mainPanelViewModel = viewModel;

            // If we have a pending status, send it now
            if (!string.IsNullOrEmpty(_lastLicenseStatus))
            {
                _mainPanelViewModel?.UpdateLicenseStatus(_lastLicenseStatus);
            }
        }

        /// <summary>
        /// The status is cached first, so it is kept even when no view model is registered yet or
        /// the dispatcher call fails.
        /// </summary>
        private static void UpdateLicenseStatus(string message)
        {
            // Store the status so we can forward it when the VM is ready
            _lastLicenseStatus = message ?? string.Empty;

            try
            {
                // The delegate reads _lastLicenseStatus when it runs on the UI thread, so a newer
                // message stored in the meantime is the one shown.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        if (_mainPanelViewModel != null)
                        {
                            _mainPanelViewModel.UpdateLicenseStatus(_lastLicenseStatus);
                        }
                    }
                    catch
                    {
                        // Best effort - don't crash if status update fails
                    }
                });
            }
            catch
            {
                // Best effort - don't crash if we can't access Application.Current safely
            }
        }

        /// <summary>
        /// Builds a mutex name from the database in the main connection string, for example catalog
        /// "StoreDB" gives "Global\MELDEZOStoreAssistant_StoreDB". The Global prefix makes the name
        /// machine-wide across sessions. A missing or unparsable connection string uses "Unknown",
        /// so all such instances share one name.
        /// </summary>
        private bool AcquireDbMutex()
        {
            var dbName = "Unknown";

            var cs = MELDEZOStoreConfigManager.Instance.HubConfig?.MainDatabaseConnectionString;
            if (!string.IsNullOrWhiteSpace(cs))
            {
                try
                {
                    var builder = new SqlConnectionStringBuilder(cs);
                    if (!string.IsNullOrWhiteSpace(builder.InitialCatalog)) dbName = builder.InitialCatalog;
                }
                catch
                {
                }
            }

            if (string.IsNullOrWhiteSpace(dbName)) dbName = "Unknown";

            try
            {
                // The mutex is requested as initially owned. createdNew is false when another
                // process already holds the name, and that case returns false.
                _dbMutex = new Mutex(true, $"Global\\MELDEZOStoreAssistant_{dbName}", out var createdNew);

                if (!createdNew) return false;

                return true;
            }
            catch
            {
                // If mutex can not be created, treat as failure 
                return false;
            }
        }
    }
}
