/*
 * Backs the assistant's settings screen: it edits the shared FlashHubConfig, validates it, saves
 * it through ConfigManager, and also reads and writes the central model held by
 * MELDEZODataManager. Each command is created on first access and hands off to a private Execute
 * method. Save and cancel go through virtual On… hooks, and IsClientApp switches between server
 * and store behaviour. Validation runs in two modes chosen by isTestingConnectionOnly: a
 * connection-only test that records successes, and a full check before saving. A timer started
 * when the view loads polls AssistantContext for the input gateway's hosting status, and async
 * data calls are run synchronously by blocking on Task.Run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Helpers;
using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Assistant.Views.Settings;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Communication.Settings;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.Controls;
using MELDADEX.Framework.UI.Helpers;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantSettingsViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantSettingsViewModel
    {
        #region Fields
        /// <summary>
        /// Started by the synchronize command with the config file path; it is launched by bare
        /// file name, not a full path.
        /// </summary>
        private const string InitialSyncClientToolName = @"MELDADEX.Central.Tool.InitialSync.Client.exe";
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so IsServiceRunning is set
        /// off the UI thread on every tick.
        /// </summary>
        private readonly Timer refreshTimer;

        /// <summary>
        /// -1 marks "not loaded yet"; CurrentStoreID queries the database on first read and caches
        /// any non-negative result.
        /// </summary>
        private int currentStoreID = -1;
        private UICommand saveCommand;
        private UICommand cancelCommand;
        private UICommand testConnectionCommand;
        private UICommand synchronizeDbCommand;
        private UICommand prepareDbCommand;
        private UICommand recreateConfigCommand;
        private ObservableRangeCollection<StoreModel> storeCollection;
        /// <summary>
        /// True only while the test-connection command is validating: OnValidate then checks just
        /// the connection string, and ValidateProperty records successes.
        /// </summary>
        private bool isTestingConnectionOnly = false;
        private IRMHLogger logger;
        private int selectedEventLimitDays;
        private bool _isServiceRunning;
        private bool recreateConfig;
        private string centralInputGW;
        private bool centralForceUpdate;
        /// <summary>
        /// Shared by both FBA commands: while either runs, both CanExecute methods return false so
        /// neither can start twice.
        /// </summary>
        private bool isTestingService;
        private UICommand checkFBAInputGWConnectionCommand;
        private UICommand saveFBAConfigCommand;

        #endregion

        #region Properties

        /// <summary>
        /// SqlCommand.CommandTimeout is in seconds, so 900 allows a query 15 minutes.
        /// </summary>
        public static readonly int PREPAREDB_TIMEOUT = 900;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the fixed day choices and creates the refresh timer without starting it;
        /// OnViewLoaded starts it, and AutoReset makes it fire repeatedly.
        /// </summary>
        public MELDEZOAssistantSettingsViewModel(IRMHLogger logger)
        {
            this.logger = logger;
            this.EventLimitDays = new ObservableCollection<int>()
            {
                7,
                15,
                30,
                45,
                90,
            };
            this.FailedJobLimitDays = new ObservableCollection<int>();
            // Runs i from 1 up to but not including 31, giving the 30 choices 1..30.
            for (int i = 1; i < 31; i++)
                this.FailedJobLimitDays.Add(i);

            this.refreshTimer = new Timer(AssistantContext.HostingStatusRefreshInterval);
            this.refreshTimer.Elapsed += RefreshTimer_Elapsed;
            this.refreshTimer.AutoReset = true;
        }
        /// <summary>
        /// Its CanExecute reads CentralInputGW and isTestingService, so the CentralInputGW setter
        /// and the command's own handler must call NotifyCanExecuteChanged to refresh the button.
        /// </summary>
        public UICommand CheckFBAInputGWConnectionCommand
        {
            get
            {
                if (this.checkFBAInputGWConnectionCommand == null)
                {
                    this.checkFBAInputGWConnectionCommand = new UICommand(ExecuteCheckFBAInputGWConnectionCommand, CanExecuteCheckFBAInputGWConnectionCommand);
                }
                return this.checkFBAInputGWConnectionCommand;
            }
        }
        public UICommand SaveFBAConfigCommand
        {
            get
            {
                if (this.saveFBAConfigCommand == null)
                {
                    this.saveFBAConfigCommand = new UICommand(ExecuteSaveFBACommand, CanExecuteSaveFBACommand);
                }
                return this.saveFBAConfigCommand;
            }
        }
        public MELDADEXCentralModel CentralModel { get; set; }

        public string CentralInputGW
        {
            get
            {
                return centralInputGW;
            }
            set
            {
                centralInputGW = value;
                OnPropertyChanged(nameof(CentralInputGW));
                // Both FBA commands depend on CentralInputGW, so both are re-queried after every
                // edit.
                CheckFBAInputGWConnectionCommand.NotifyCanExecuteChanged();
                SaveFBAConfigCommand.NotifyCanExecuteChanged();
            }
        }

        public bool CentralForceUpdate
        {
            get
            {
                return centralForceUpdate;
            }
            set
            {
                centralForceUpdate = value;
                OnPropertyChanged(nameof(CentralForceUpdate));
            }
        }

        public ObservableCollection<int> FailedJobLimitDays { get; set; }
        /// <summary>
        /// Has no backing field: it reads and writes FlashHubConfig.RuntimeConfig directly, so the
        /// value is written to disk only by a later ConfigManager.Save, and cancel replaces it with
        /// the reloaded config.
        /// </summary>
        public int SelectedFailedJobLimitDays
        {
            get
            {
                return FlashHubConfig.RuntimeConfig.FailJobLimitDays;
            }
            set
            {
                FlashHubConfig.RuntimeConfig.FailJobLimitDays = value;
                OnPropertyChanged(nameof(SelectedFailedJobLimitDays));
            }
        }
        public ObservableCollection<int> EventLimitDays { get; set; }
        public int SelectedEventLimitDays
        {
            get
            {
                return FlashHubConfig.RuntimeConfig.EventLimitDays;
            }
            set
            {
                FlashHubConfig.RuntimeConfig.EventLimitDays = value;
                OnPropertyChanged(nameof(SelectedEventLimitDays));
            }
        }

        public UICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new UICommand(ExecuteSaveCommand);
                }
                return this.saveCommand;
            }
        }

        public UICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new UICommand(ExecuteCancelCommand);
                }
                return this.cancelCommand;
            }
        }

        public UICommand TestConnectionCommand
        {
            get
            {
                if (this.testConnectionCommand == null)
                {
                    this.testConnectionCommand = new UICommand(ExecuteTestConnectionCommand);
                }
                return this.testConnectionCommand;
            }
        }

        public UICommand SynchronizeDbCommand
        {
            get
            {
                if (this.synchronizeDbCommand == null)
                {
                    this.synchronizeDbCommand = new UICommand(ExecuteSynchronizeDbCommand);
                }
                return this.synchronizeDbCommand;
            }
        }

        public UICommand PrepareDbCommand
        {
            get
            {
                if (this.prepareDbCommand == null)
                {
                    this.prepareDbCommand = new UICommand(ExecutePrepareDbCommand);
                }
                return this.prepareDbCommand;
            }
        }

        public UICommand RecreateConfigCommand
        {
            get
            {
                if (this.recreateConfigCommand == null)
                {
                    this.recreateConfigCommand = new UICommand(ExecuteRecreateConfigCommand);
                }
                return this.recreateConfigCommand;
            }
        }
        /// <summary>
        /// Filled once on first read from CurrentStoreID; later store changes in the database are
        /// not reflected until a new view model is created.
        /// </summary>
        public ObservableRangeCollection<StoreModel> StoreCollection
        {
            get
            {
                if (this.storeCollection == null)
                {
                    this.storeCollection = new ObservableRangeCollection<StoreModel>();
                    this.storeCollection.AddRange(this.GetStoreCollection());
                }
                return this.storeCollection;
            }
        }

        /// <summary>
        /// Cached after the first query; OnExecuteSaveCommand calls GetStoreID directly and so
        /// always queries fresh.
        /// </summary>
        public int CurrentStoreID
        {
            get
            {
                if (this.currentStoreID < 0)
                {
                    this.currentStoreID = this.GetStoreID();
                }
                return this.currentStoreID;
            }
        }

        /// <summary>
        /// Derived view models override this; it chooses the store list used when recreating
        /// config, the firewall rule name, the client-only output URL check and the mode passed to
        /// database preparation.
        /// </summary>
        public virtual bool IsClientApp
        {
            get
            {
                return false;
            }
        }

        public virtual IRMHCSetting MELDEZOSetting
        {
            get;
            set;
        }

        public bool IsServiceRunning
        {
            get
            {
                return _isServiceRunning;
            }
            set
            {
                SetProperty(ref _isServiceRunning, value);
            }
        }
        public bool RecreateConfig
        {
            get
            {
                return recreateConfig;
            }
            set
            {
                SetProperty(ref recreateConfig, value);
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// With RecreateConfig set, backs up the config, rebuilds the additional service config
        /// from the store list, saves, reloads and reinitializes the SQL data manager. Otherwise it
        /// only sets the destination, saves and reloads. Both paths then update the firewall rule.
        /// Exceptions are logged and shown here and not rethrown, so the catch in
        /// ExecuteSaveCommand sees only what an override lets escape.
        /// </summary>
        protected virtual void OnExecuteSaveCommand(object parameter)
        {
            try
            {
                int storeID = GetStoreID();
                if (RecreateConfig)
                {
                    // Writes the current config to ConfigFile + ".bak" before it is overwritten.
                    ConfigManager.SaveAs(FlashHubConfig, ConfigManager.ConfigFile + ".bak");
                    FlashHubConfig.Destination = new Destination(storeID);
                    List<int> storeIDList = new List<int>();

                    if (!IsClientApp)
                    {
                        storeIDList = Task.Run(async () => await StoreListHelper.GetStoreList(FlashHubConfig.MainDatabaseConnectionString)).GetAwaiter().GetResult();
                    }
                    else
                    {
                        // A client app has no store list query; it uses store 0 only.
                        storeIDList.Add(0);
                    }

                    // Ensures the current store is in the list and first when added: list [3, 5]
                    // with storeID 7 becomes [7, 3, 5], while storeID 5 leaves it unchanged.
                    if (!storeIDList.Contains(storeID))
                    {
                        storeIDList.Insert(0, storeID);
                    }

                    ConfigManager.BuildAdditionalServiceConfig(FlashHubConfig, GetStoreID(), storeIDList);

                    ConfigManager.Save(FlashHubConfig);
                    ConfigManager.Reload();
                    // Reinitialized after Reload so the data manager uses the connection string
                    // from the config just written.
                    Controller.SqlDataManager.Initialize
                    (
                        new MELDADEX.Framework.Arguments.MELDADEXSqlDataManagerInitArgument
                        {
                            ConnectionString = ConfigManager.HubConfig.MainDatabaseConnectionString,
                            Logger = AssistantContext.Logger,
                        }
                    );
                }
                else
                {
                    FlashHubConfig.Destination = new Destination(storeID);
                    ConfigManager.Save(FlashHubConfig);
                    ConfigManager.Reload();
                }
                // Uses the port of the first input gateway; an empty InputGateways list throws
                // here and reaches the catch, showing the failure message even though the config
                // was already saved.
                FirewallRuleHelper.UpdateOrReCreateInboundRule(IsClientApp ? Strings.Central_Store_FirewallRule_Name : Strings.Central_Server_FirewallRule_Name, FlashHubConfig.InputGateways[0].Port.ToString());

                MessageBox.Show(Strings.Settings_Database_ConfigFile_Success);
            }
            catch (System.Exception e)
            {
                this.logger.Error(e);
                MessageBox.Show(Strings.Settings_Database_ConfigFile_Fail);
            }
        }

        /// <summary>
        /// Discards unsaved edits by reloading from disk and rebinding FlashHubConfig to the
        /// reloaded config.
        /// </summary>
        protected virtual void OnExecuteCancelCommand(object parameter)
        {
            ConfigManager.Reload();
            FlashHubConfig = ConfigManager.HubConfig;
        }

        /// <summary>
        /// The connection string is always checked. Hub, SSL, each gateway and processor, and the
        /// custom service are checked only on a full validation. For a client app, each output
        /// gateway's first destination URL is checked, and null is passed to the URL rule when it
        /// has no destinations. The result is true only if no errors were recorded.
        /// </summary>
        protected override bool OnValidate()
        {
            ValidateProperty<ConnectionStringValidationRule>(Strings.DatabaseConnection, FlashHubConfig.MainDatabaseConnectionString);

            if (!this.isTestingConnectionOnly)
            {
                ValidateProperty<ServiceConfigValidationRule>(Strings.HubInformation, FlashHubConfig);
                ValidateProperty<SslCertificateValidationRule>(Strings.Sercurity, FlashHubConfig);
                foreach (var input in FlashHubConfig.InputGateways)
                {
                    ValidateProperty<ServiceConfigValidationRule>(Strings.InputGateway, input);
                }
                foreach (var boProcessor in FlashHubConfig.BoProcessors)
                {
                    ValidateProperty<ServiceConfigValidationRule>(Strings.BoProsessor, boProcessor);
                }
                foreach (var output in FlashHubConfig.OutputGateways)
                {
                    ValidateProperty<ServiceConfigValidationRule>(Strings.OutputGateway, output);
                    if (IsClientApp)
                    {
                        if (output.Destinations.Count < 1)
                            ValidateProperty<UrlValidationRule>(Strings.Central_App_Label_OutputGateway, null);
                        else
                            ValidateProperty<UrlValidationRule>(Strings.Central_App_Label_OutputGateway, output.Destinations[0].DestinationUrl);
                    }
                }
                ValidateProperty<ServiceConfigValidationRule>(Strings.BoProsessor, FlashHubConfig.CustomService);
            }

            return !HasErrors;
        }

        /// <summary>
        /// A success is added only when Errors is empty, which counts all errors so far, not just
        /// this property's. It is marshalled to the main thread because the connection test runs
        /// inside BusyIndicator.StartAsync.
        /// </summary>
        protected override void ValidateProperty<TRule>(string name, object value)
        {
            base.ValidateProperty<TRule>(name, value);
            if (this.Errors.Count == 0 && this.isTestingConnectionOnly)
            {
                ThreadHelper.RunInMainThread(() =>
                {
                    this.Successes.Add(name, MELDADEX.Central.Communication.Resources.Strings.Message_TestConnectionSuccess);
                });
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Runs one status refresh immediately so IsServiceRunning is correct before the first
        /// tick, then starts polling. It resets RecreateConfig and loads the setting subviews only
        /// on the first load. It then blocks on fetching the central model and copies its flag and
        /// URL into the bindable properties, whose setters refresh the FBA commands.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            RefreshTimer_Elapsed(this, null);
            this.refreshTimer.Start();
            RecreateConfig = false;
            if (this.IsFirstLoad())
            {
                this.OnLoadSettingViews();
            }
            CentralModel = Task.Run(async () => await MELDEZODataManager.Instance.GetMELDADEXCentralModel(true)).GetAwaiter().GetResult();
            CentralForceUpdate = CentralModel.IsForceUpdate;
            CentralInputGW = CentralModel.HubURL;
        }

        /// <summary>
        /// Activates the database, service and custom settings subviews; virtual so a derived view
        /// model can load a different set.
        /// </summary>
        protected virtual void OnLoadSettingViews()
        {
            ViewManager.ActiveView(new MELDEZOAssistantDatabaseSettings());
            ViewManager.ActiveView(new MELDEZOAssistantServiceSettings());
            ViewManager.ActiveView(new MELDEZOAssistantCustomSettings());
        }

        /// <summary>
        /// A failed validation returns before anything is saved; an exception escaping the hook is
        /// shown as an error under the install label instead of propagating.
        /// </summary>
        private void ExecuteSaveCommand(object parameter)
        {
            if (!this.Validate())
            {
                return;
            }
            try
            {
                OnExecuteSaveCommand(parameter);
            }
            catch (System.Exception e)
            {
                AddError(MELDADEX.Central.Communication.Resources.Strings.Wizard_Description_Install, e.Message);
                return;
            }
        }

        private void ExecuteCancelCommand(object parameter)
        {
            OnExecuteCancelCommand(parameter);
        }

        /// <summary>
        /// Rebuilds the additional service config from the cached store ID and the cached
        /// StoreCollection IDs, then saves. Unlike the save path, it makes no .bak copy and does no
        /// reload.
        /// </summary>
        private void ExecuteRecreateConfigCommand(object arg)
        {
            try
            {
                this.logger.Info("Recreate config.");
                ConfigManager.BuildAdditionalServiceConfig(FlashHubConfig, CurrentStoreID, StoreCollection.Select(o => o.ID));
                ConfigManager.Save(FlashHubConfig);
                MessageBox.Show(Strings.Settings_Database_ConfigFile_Success);
            }
            catch (System.Exception e)
            {
                this.logger.Error(e);
                MessageBox.Show(Strings.Settings_Database_ConfigFile_Fail);
            }
        }

        /// <summary>
        /// Blocks the caller until the current store ID is read from the main database.
        /// </summary>
        private int GetStoreID()
        {
            return Task.Run(async () => await StoreListHelper.GetCurrentStoreID(FlashHubConfig.MainDatabaseConnectionString)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Uses the overload taking a store ID and returning StoreModel items, not the async one
        /// taking a connection string.
        /// </summary>
        private List<StoreModel> GetStoreCollection()
        {
            return StoreListHelper.GetStoreList(this.CurrentStoreID);
        }

        /// <summary>
        /// The flag is set and cleared around Validate inside the busy-indicator action, so only
        /// this run uses the connection-only rules.
        /// </summary>
        private void ExecuteTestConnectionCommand(object obj)
        {
            BusyIndicator.StartAsync(() =>
            {
                this.isTestingConnectionOnly = true;
                this.Validate();
                this.isTestingConnectionOnly = false;
            });
        }

        private void ExecuteSynchronizeDbCommand(object obj)
        {
            // Quotes the config path so a path with spaces reaches the tool as a single argument
            // after -c.
            var args = $@"-c ""{ConfigManager.ConfigFile}""";
            Process.Start(InitialSyncClientToolName, args);
        }

        private void ExecutePrepareDbCommand(object obj)
        {
            PrepareDatabaseHelper.PrepareDatabase(FlashHubConfig.MainDatabaseConnectionString, this.IsClientApp);
        }

        /// <summary>
        /// Runs a non-query on the given connection with the 900-second timeout; failures are
        /// logged and then rethrown to the caller.
        /// </summary>
        private void RunSql(string qry, SqlConnection connection)
        {
            try
            {
                using (var cmd = RHSqlConnectionHelper.CreateCommand(connection))
                {
                    cmd.CommandTimeout = PREPAREDB_TIMEOUT;
                    cmd.CommandText = qry;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception e)
            {
                this.logger.Error(e);
                throw e;
            }
        }


        private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // True only when an InputGateway entry exists and its HostingStatus is Running; with
            // no such entry, ?. yields null, which is not equal to Running, so the result is
            // false.
            IsServiceRunning = AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEX.Communication.Flash.Enums.MELDADEXFlashServiceType.InputGateway)?.HostingStatus == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Disables the command while running, then GETs CentralInputGW with trailing slashes
        /// trimmed plus "/ping", so values ending in "/" or "//" produce the same URL as without.
        /// Success needs a success status, a "Source" header with at least one value equal to the
        /// current destination's string, and a body of exactly "1". Any other outcome or exception
        /// shows the failure box, and finally re-enables the command.
        /// </summary>
        private async void ExecuteCheckFBAInputGWConnectionCommand(object obj)
        {
            this.isTestingService = true;
            this.CheckFBAInputGWConnectionCommand.NotifyCanExecuteChanged();
            try
            {
                var response = await ApiConsumerHelper.QueryResponseApi($"{CentralInputGW.TrimEnd('/')}/ping");
                // All(...) is true when no Source value matches the current destination, which
                // counts as a failure.
                if (!response.IsSuccessStatusCode || !response.Headers.Contains("Source") || response.Headers.GetValues("Source").All(o => o != AssistantContext.CurrentDestination.ToString()))
                {
                    MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.Assitant_General_Label, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var responseContent = await response.Content.ReadAsStringAsync();
                if (responseContent != "1")
                {
                    MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.Assitant_General_Label, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Strings.Assitant_Test_ServerConnection_Success, Strings.Assitant_General_Label, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.Assitant_General_Label, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.isTestingService = false;
                this.CheckFBAInputGWConnectionCommand.NotifyCanExecuteChanged();
            }
        }

        private bool CanExecuteCheckFBAInputGWConnectionCommand(object arg)
        {
            if (isTestingService)
                return false;
            return !string.IsNullOrEmpty(CentralInputGW);
        }

        /// <summary>
        /// Uses the same disable/re-enable pattern as the ping check; SaveFBAConfig blocks, so the
        /// work finishes before finally runs. A failure shows the connection-failed box, and
        /// success shows nothing.
        /// </summary>
        private async void ExecuteSaveFBACommand(object obj)
        {
            this.isTestingService = true;
            this.SaveFBAConfigCommand.NotifyCanExecuteChanged();
            try
            {
                SaveFBAConfig();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.Assitant_General_Label, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                this.isTestingService = false;
                this.SaveFBAConfigCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Enabled when no FBA operation is running and either a URL is entered or force update is
        /// on.
        /// </summary>
        private bool CanExecuteSaveFBACommand(object arg)
        {
            if (isTestingService)
                return false;
            return !string.IsNullOrEmpty(CentralInputGW) || CentralForceUpdate;
        }

        /// <summary>
        /// IsForceUpdate is always copied, but HubURL only when force update is on, so an edited
        /// URL is not written while force update is off. It then blocks until the model is stored.
        /// </summary>
        private void SaveFBAConfig()
        {
            CentralModel.IsForceUpdate = CentralForceUpdate;
            if (CentralForceUpdate)
            {
                CentralModel.HubURL = CentralInputGW;
            }
            Task.Run(async () =>
            {
                await MELDEZODataManager.Instance.SetMELDADEXCentralModel(CentralModel);
            }).GetAwaiter().GetResult();
        }
        #endregion

    }
}
