/*
 * Backs the store-side settings screen: it registers five settings views in a fixed order, holds
 * the date range and record-type switches for the consistency checker, and runs two commands. The
 * checker command turns the dates, application name and switches into a command line and starts an
 * executable from the application folder without waiting for it. The connection command pings the
 * first output gateway's first destination URL and reports the outcome in message boxes. The
 * isTestingService flag disables that command while its request is in flight.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views.Settings;
using MELDADEX.Central.Communication.Store.Assistant.Views.Settings;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;


namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantSettingsViewModel : MELDEZOAssistantSettingsViewModel
    {
        /// <summary>
        /// Read by CanExecuteCheckServerConnectionCommand. The connection handler sets it before
        /// its request and clears it in its finally block.
        /// </summary>
        private bool isTestingService = false;
        private const string ConsistencyCheckerName = "MELDADEX.Central.ConsistencyChecker.exe";
        public MELDEZOStoreAssistantSettingsViewModel(IRMHLogger logger) : base(logger)
        {
            this.SalesConsistencyCheckerCommand = new UICommand(ExecuteSalesConsistencyCheckerCommand);
            this.CheckServerConnectionCommand = new UICommand(ExecuteCheckServerConnectionCommand, CanExecuteCheckServerConnectionCommand);

            // To is set first and From is derived from it, so To at noon on a Friday gives From at
            // noon on the previous Friday.
            SccToDate = DateTime.Now;
            SccFromDate = SccToDate.AddDays(-7);
            CcSyncSales = false;
            CcSyncOrders = false;
            // This one is assigned through the field, so no change notification is raised for it.
            this.ccSyncPOs = false;
        }

        public override bool IsClientApp => true;

        private DateTime sccFromDate;
        private DateTime sccToDate;
        private bool ccSyncSales;
        private bool ccSyncOrders;
        private bool ccSyncPOs;
        private bool ccSyncDropPayout;
        private bool ccSyncTimeClock;

        protected override void OnLoadSettingViews()
        {
            // Each call hands a new view instance to ViewManager, and the views are activated in
            // the order of these calls.
            ViewManager.ActiveView(new MELDEZOAssistantDatabaseSettings());
            ViewManager.ActiveView(new MELDEZOAssistantServiceSettings());
            ViewManager.ActiveView(new MELDEZOAssistantCentralServiceSettings());
            ViewManager.ActiveView(new MELDEZOAssistantSCCSettings());
            ViewManager.ActiveView(new MELDEZOAssistantCustomSettings());
        }

        private bool CanExecuteCheckServerConnectionCommand(object arg)
        {
            if (isTestingService)
            {
                return false;
            }
            // A null gateway list, destination list or URL yields the empty string, which disables
            // the command.
            return !string.IsNullOrEmpty(FlashHubConfig.OutputGateways?.FirstOrDefault()?.Destinations?.FirstOrDefault()?.DestinationUrl ?? string.Empty);
        }

        public DateTime SccFromDate
        {
            get { return sccFromDate; }
            set
            {
                sccFromDate = value;
                this.OnPropertyChanged("SccFromDate");
            }
        }

        public DateTime SccToDate
        {
            get { return sccToDate; }
            set
            {
                sccToDate = value;
                this.OnPropertyChanged("SccToDate");
            }
        }

        public bool CcSyncSales
        {
            get { return ccSyncSales; }
            set
            {
                if (ccSyncSales != value)
                {
                    ccSyncSales = value;
                    this.OnPropertyChanged("CcSyncSales");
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
                    this.OnPropertyChanged("CcSyncOrders");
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
                    this.OnPropertyChanged("CcSyncPOs");
                }
            }
        }

        public bool CcSyncDropPayout { get => this.ccSyncDropPayout; set => base.SetProperty(ref this.ccSyncDropPayout, value); }
        public bool CcSyncTimeClock { get => this.ccSyncTimeClock; set => base.SetProperty(ref this.ccSyncTimeClock, value); }
        public UICommand SalesConsistencyCheckerCommand { get; }
        public UICommand CheckServerConnectionCommand { get; }

        private void ExecuteSalesConsistencyCheckerCommand(object obj)
        {
            string cmdPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConsistencyCheckerName);
            string parameters = string.Empty;

            System.Collections.Generic.List<string> p = new System.Collections.Generic.List<string>();
            // Both dates are formatted as yyyy-MM-dd, so any time of day is dropped.
            p.Add(this.SccFromDate.ToString("yyyy-MM-dd"));
            p.Add(this.SccToDate.ToString("yyyy-MM-dd"));
            // The quotes keep an application name that contains spaces as a single argument.
            p.Add(@"-c """ + Constants.AppName + @"""");
            string sy = "-i:";
            if (CcSyncSales) sy += " s";
            if (CcSyncOrders) sy += " o";
            if (CcSyncPOs) sy += " po";
            if (CcSyncDropPayout) sy += " dp";
            if (CcSyncTimeClock) sy += " tc";

            // "-i:" alone is three characters, so the option is added only when at least one
            // switch appended a code. For example, Sales and POs on give "-i: s po", and no switch
            // on gives no -i: argument.
            if (sy.Length > 3) p.Add(sy);
            parameters = string.Join(" ", p);
            // Starts the tool and returns at once, without waiting for it or reading its exit
            // code. The executable must sit in the application base directory.
            System.Diagnostics.Process.Start(cmdPath, parameters);
        }

        private async void ExecuteCheckServerConnectionCommand(object obj)
        {
            // Raising CanExecuteChanged before the await disables the button while the request
            // runs. The finally block re-enables it on every path.
            isTestingService = true;
            this.CheckServerConnectionCommand.NotifyCanExecuteChanged();
            try
            {
                // First throws on an empty list, and that exception lands in the catch below.
                // Trimming a trailing slash keeps a single slash before ping.
                string url = FlashHubConfig.OutputGateways?.First().Destinations?.First().DestinationUrl ?? string.Empty;
                var response = await ApiConsumerHelper.QueryResponseApi(url.TrimEnd('/') + @"/ping");
                // Passes only if the call succeeded, the response carries a Source header, and at
                // least one Source value equals the name of Destination.Central.
                if (!response.IsSuccessStatusCode
                || !response.Headers.Contains("Source")
                || response.Headers.GetValues("Source").All(o => o != MELDADEX.Communication.Core.Models.Destination.Central.ToString()))
                {
                    MessageBox.Show(Resources.Strings.Assitant_Test_ServerConnection_Failed, Resources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var data = await response.Content.ReadAsStringAsync();
                // The body must be exactly "1". Any other text, including surrounding whitespace,
                // counts as failure.
                if (data != "1")
                {
                    MessageBox.Show(Resources.Strings.Assitant_Test_ServerConnection_Failed, Resources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Resources.Strings.Assitant_Test_ServerConnection_Success, Resources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                // Exceptions, such as an unreachable host, show a different message from the one
                // for a failed response. Because the handler is async void, this catch keeps
                // failures from escaping to the dispatcher.
                MessageBox.Show(Resources.Strings.Store_Assitant_Test_ServerConnection_Fail, Resources.Strings.App_Title_CentralClient);
            }
            finally
            {
                isTestingService = false;
                this.CheckServerConnectionCommand.NotifyCanExecuteChanged();
            }
        }
    }
}
