/*
 * Backs the store-side settings screen: it registers the settings views, holds the date range and
 * record-type switches for the consistency check, and runs three commands. The consistency command
 * turns the current switches into a command line and launches a separate executable from the
 * application folder. The two test commands read the first gateway's first destination URL from
 * FlashHubConfig, call the server, and report the outcome in message boxes. Both test handlers set
 * isTestingService while they run, but only the connection command's CanExecute reads it.
 */
using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views.Settings;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Communication.Settings;
using MELDADEX.Central.Communication.Store.Assistant.Views.Settings;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantSettingsViewModel : MELDEZOAssistantSettingsViewModel
    {
        #region Fields

        #region Private
        /// <summary>
        /// True while a test request is in flight; CanExecuteCheckServerConnectionCommand reads it
        /// to disable the connection button until a finally block clears it.
        /// </summary>
        private bool isTestingService = false;

        /// <summary>
        /// Resolved against the application base directory at launch, so the executable must sit
        /// beside this application.
        /// </summary>
        private const string ConsistencyCheckerName = "MELDADEX.Central.ConsistencyChecker.exe";

        /// <summary>
        /// Start and end of the range passed to the tool; both are formatted as yyyy-MM-dd, so any
        /// time of day is dropped.
        /// </summary>
        private DateTime sccFromDate;
        private DateTime sccToDate;

        /// <summary>
        /// Each switch adds one code to the -i: option when the tool is launched;
        /// updateExistingData instead adds -u, but only after a confirmation prompt.
        /// </summary>
        private bool ccSyncSales;
        private bool ccSyncOrders;
        private bool ccSyncPOs;
        private bool ccSyncDropPayout;
        private bool ccSyncTimeClock;
        private bool ccAr;
        private bool updateExistingData;
        #endregion    
        #endregion

        #region Proterties 
        /// <summary>
        /// Dates default to a one-week window ending now: To is set first and From is derived from
        /// it, so To at noon on a Friday gives From at noon on the previous Friday.
        /// </summary>
        public MELDEZOStoreAssistantSettingsViewModel(IRMHLogger logger) : base(logger)
        {
            SalesConsistencyCheckerCommand = new UICommand(ExecuteSalesConsistencyCheckerCommand);
            CheckServerConnectionCommand = new UICommand(ExecuteCheckServerConnectionCommand, CanExecuteCheckServerConnectionCommand);
            CheckStoreKeyCommand = new UICommand(ExecuteCheckStoreKeyCommand);
            SccToDate = DateTime.Now;
            SccFromDate = SccToDate.AddDays(-7);
            CcSyncSales = false;
            CcSyncOrders = false;
            ccSyncPOs = false;
        }

        public override bool IsClientApp => true;

        /// <summary>
        /// The hub config's additional settings: the custom tab's switches edit them, and Save
        /// writes them with the config.
        /// </summary>
        public override IRMHCSetting MELDEZOSetting => (FlashHubConfig as MELDEZOStoreHubConfig)?.AdditionalSettings;

        /// <summary>
        /// A reloaded config brings its own settings object, which the switches must follow.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(FlashHubConfig))
            {
                base.OnPropertyChanged(nameof(MELDEZOSetting));
            }
        }
        /// <summary>
        /// Each call hands a new view instance to ViewManager, and the views are activated in the
        /// order of these calls.
        /// </summary>
        protected override void OnLoadSettingViews()
        {
            ViewManager.ActiveView(new MELDEZOAssistantDatabaseSettings());
            ViewManager.ActiveView(new MELDEZOAssistantServiceSettings());
            ViewManager.ActiveView(new MELDEZOAssistantCentralServiceSettings());
            ViewManager.ActiveView(new MELDEZOAssistantSCCSettings());
            ViewManager.ActiveView(new MELDEZOAssistantCustomSettings());
        }

        /// <summary>
        /// Returns false while a test runs. Otherwise the command is enabled only when the first
        /// output gateway's first destination has a non-empty URL; a null gateway or destination
        /// list yields the empty string and disables it.
        /// </summary>
        bool CanExecuteCheckServerConnectionCommand(object arg)
        {
            if (this.isTestingService)
                return false;

            return !string.IsNullOrEmpty(
                this.FlashHubConfig.OutputGateways?.FirstOrDefault()
                ?.Destinations?.FirstOrDefault()?.DestinationUrl ?? string.Empty);
        }

        public DateTime SccFromDate
        {
            get { return sccFromDate; }
            set
            {
                sccFromDate = value;
                OnPropertyChanged(nameof(SccFromDate));
            }
        }

        public DateTime SccToDate
        {
            get { return sccToDate; }
            set
            {
                sccToDate = value;
                OnPropertyChanged(nameof(SccToDate));
            }
        }

        public bool CcSyncSales
        {
            get
            {
                return ccSyncSales;
            }
            set
            {
                if (ccSyncSales != value)
                {
                    ccSyncSales = value;
                    OnPropertyChanged(nameof(CcSyncSales));
                }
            }
        }

        public bool CcSyncOrders
        {
            get { return ccSyncOrders; }
            set
            {
                if (ccSyncOrders != value)
                {
                    ccSyncOrders = value;
                    OnPropertyChanged(nameof(CcSyncOrders));
                }
            }
        }

        public bool CcSyncPOs
        {
            get { return ccSyncPOs; }
            set
            {
                if (ccSyncPOs != value)
                {
                    ccSyncPOs = value;
                    OnPropertyChanged(nameof(CcSyncPOs));
                }
            }
        }

        public bool CcSyncDropPayout
        {
            get { return ccSyncDropPayout; }
            set { SetProperty(ref ccSyncDropPayout, value); }
        }

        public bool CcSyncTimeClock
        {
            get { return ccSyncTimeClock; }
            set { SetProperty(ref ccSyncTimeClock, value); }
        }

        public bool CcAr
        {
            get { return ccAr; }
            set { SetProperty(ref ccAr, value); }
        }

        public bool UpdateExistingData
        {
            get { return updateExistingData; }
            set
            {
                if (updateExistingData != value)
                {
                    updateExistingData = value;
                    OnPropertyChanged(nameof(UpdateExistingData));
                }
            }
        }

        /// <summary>
        /// Inserts the configured store ID into a localized format string, reading
        /// FlashHubConfig.Destination on every get.
        /// </summary>
        public string StoreKeyExpanderHeader => string.Format(Strings.Assitant_Server_StoreKey, FlashHubConfig.Destination.StoreID);
        #endregion

        #region Commands
        public UICommand SalesConsistencyCheckerCommand { get; }
        public UICommand CheckServerConnectionCommand { get; }
        public UICommand CheckStoreKeyCommand { get; }
        #endregion

        #region Command Handler
        /// <summary>
        /// Builds the tool's command line in a fixed order: from-date, to-date, the quoted
        /// application name after -c, the import option if any switch is on, then -u. For example,
        /// with Sales and POs on and UpdateExistingData off, the arguments end in -c "&lt;app
        /// name&gt;" -i: s po.
        /// </summary>
        private void ExecuteSalesConsistencyCheckerCommand(object obj)
        {
            var exeDirectory = AppDomain.CurrentDomain.BaseDirectory;
            exeDirectory = Path.Combine(exeDirectory, ConsistencyCheckerName);

            string cmdArguments = string.Empty;

            List<string> arguments = new List<string>();

            arguments.Add(SccFromDate.ToString("yyyy-MM-dd"));
            arguments.Add(SccToDate.ToString("yyyy-MM-dd"));
            // The quotes keep an application name that contains spaces as a single argument.
            arguments.Add("-c \"" + Constants.AppName + "\"");

            var importOptions = "-i:";
            if (CcSyncSales)
                importOptions += " s";
            if (CcSyncOrders)
                importOptions += " o";
            if (CcSyncPOs)
                importOptions += " po";
            if (CcSyncDropPayout)
                importOptions += " dp";
            if (CcSyncTimeClock)
                importOptions += " tc";
            if (CcAr)
                importOptions += " ar";

            // "-i:" alone is three characters, so the option is added only when at least one
            // switch appended a code; with no switch selected, the tool gets no -i: argument.
            if (importOptions.Length > 3)
                arguments.Add(importOptions);

            // Cancel in the confirmation aborts the whole launch, not just the -u flag; OK adds -u
            // and continues.
            if (UpdateExistingData)
            {
                if (MessageBox.Show(Strings.UpdateExistingData_Question,
                    Strings.App_Title_CentralClient,
                    MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;
                arguments.Add("-u");
            }

            cmdArguments = string.Join(" ", arguments);

            // Starts the tool and returns at once, without waiting for it or reading its exit
            // code.
            Process.Start(exeDirectory, cmdArguments);


        }

        /// <summary>
        /// Raising CanExecuteChanged before the await disables the button while the request runs,
        /// and the finally block re-enables it on every path. Because the handler is async void,
        /// the catch keeps any failure from escaping into the UI.
        /// </summary>
        private async void ExecuteCheckServerConnectionCommand(object obj)
        {
            this.isTestingService = true;
            CheckServerConnectionCommand.NotifyCanExecuteChanged();
            try
            {
                //Check central server...
                var response = await ApiConsumerHelper.QueryResponseApi(
                    (this.FlashHubConfig.OutputGateways?.First()
                    .Destinations?.First().DestinationUrl ?? string.Empty).TrimEnd('/') + "/ping");

                // Passes only if the call succeeded, the response carries a Source header, and at
                // least one Source value equals the name of Destination.Central. Trimming a
                // trailing slash from the URL earlier keeps a single slash before ping.
                if (!response.IsSuccessStatusCode
                    || !response.Headers.Contains("Source")
                    || response.Headers.GetValues("Source").All(o => o != Destination.Central.ToString()))
                {
                    MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The body must be exactly "1"; any other text, including surrounding whitespace,
                // counts as failure.
                if (await response.Content.ReadAsStringAsync() != "1")
                {
                    MessageBox.Show(Strings.Assitant_Test_ServerConnection_Failed, Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Strings.Assitant_Test_ServerConnection_Success, Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch
            {
                // Exceptions, such as an unreachable host, show a different message from the one
                // for a failed response.
                MessageBox.Show(Strings.Store_Assitant_Test_ServerConnection_Fail, Strings.App_Title_CentralClient);
            }
            finally
            {
                this.isTestingService = false;
                CheckServerConnectionCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Posts the store ID and key as uncompressed JSON to validateStoreKey on the same first
        /// destination URL. The key counts as valid only when ServiceResults.IsOk accepts the
        /// result. It sets the shared flag, which disables the connection test in the meantime.
        /// </summary>
        private async void ExecuteCheckStoreKeyCommand(object obj)
        {
            this.isTestingService = true;
            CheckStoreKeyCommand.NotifyCanExecuteChanged();
            try
            {
                // The serializer is called without options, so the property names StoreId and Key
                // are written exactly as declared.
                var stringContent = JsonSerializer.Serialize(new
                {
                    StoreId = this.FlashHubConfig.Destination.StoreID,
                    Key = this.FlashHubConfig.StoreKey
                });

                var apiPath = (this.FlashHubConfig.OutputGateways?.First()
                    .Destinations?.First().DestinationUrl ?? string.Empty).TrimEnd('/') + "/validateStoreKey";

                if (!ServiceResults.IsOk(await ApiConsumerHelper.PostApiAndReturnResult_WithNonCompressContent(apiPath, stringContent)))
                {
                    MessageBox.Show(Strings.Assitant_Test_ServerKey_Failed, Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Strings.Store_Assitant_Test_StoreKey_Success, Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                MessageBox.Show(Strings.Assitant_Test_ServerKey_Failed, Strings.App_Title_CentralClient);
            }
            finally
            {
                this.isTestingService = false;
                CheckStoreKeyCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Adds the store key rule to validation before the base class runs its own checks and
        /// produces the result.
        /// </summary>
        protected override bool OnValidate()
        {
            this.ValidateProperty<StoreKeyValidationRule>(
               Strings.StoreKey,
               this.FlashHubConfig.StoreKey);

            return base.OnValidate();
        }
        #endregion
    }
}
