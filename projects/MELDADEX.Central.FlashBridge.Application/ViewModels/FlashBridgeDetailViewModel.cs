/*
 * Backs the detail window with the product version, the hub connection flag and the list of
 * packages waiting in the vault. The controller sets Vault and pushes status through UpdateStatus.
 * The list is reloaded from the vault when the view loads and each time it becomes visible, and it
 * is cleared when nothing remains.
 */
using Newtonsoft.Json;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MELDADEX.Communication.Core.Helpers;
using System.Collections.Generic;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Central.Data.Models;

namespace MELDADEX.Central.FlashBridge.Application.ViewModels
{
    public class FlashBridgeDetailViewModel : ViewModelBase
    {
        string version;
        bool hubServiceStatus;

        UICommand detailsCommand;

        public ObservableRangeCollection<BusinessObjectHolder> PendingJobs { get; } = new ObservableRangeCollection<BusinessObjectHolder>();

        // ********************** Functions ********************** //

        #region Constructor
        public FlashBridgeDetailViewModel()
        {

        }
        #endregion

        #region Commands

        public UICommand DetailsCommand
        {
            get
            {
                if (detailsCommand == null)
                    detailsCommand = new UICommand(ExecuteDetailsCommand);
                return detailsCommand;
            }
        }
        #endregion

        #region Binding Property

        public string Version
        {
            get
            {
                // Read once from the running assembly file's product version and cached; an empty
                // or whitespace result is read again on the next call.
                if (string.IsNullOrWhiteSpace(version))
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    version = versionInfo.ProductVersion;
                }
                return version;
            }
        }

        public bool HubServiceStatus
        {
            get => hubServiceStatus;
            set
            {
                SetProperty(ref hubServiceStatus, value);
            }
        }

        public MELDADEXFlashBridgeVault Vault { get; internal set; }

        /// <summary>
        /// Contains no await, so it finishes synchronously and the callers below block on it. If
        /// reading the vault throws, the previous list stays because Clear has not run yet.
        /// </summary>
        public async Task FetchPendingJobs()
        {
            if (Vault == null) 
                return;

            try
            {
                IEnumerable<BusinessObjectHolder> result = Vault.GetAll<BusinessObjectHolder>();

                PendingJobs.Clear();
                if (result != null && result.Any())
                {
                    // Newest packages come first, ordered by Date descending.
                    PendingJobs.AddRange(result.OrderByDescending(x => x.Date));
                }
            }
            catch (Exception)
            {
            }
        }

        public void UpdateStatus(bool isConnected, int remainCount)
        {
            HubServiceStatus = isConnected;
            // Only a count of zero changes the list; any other count leaves the shown entries
            // until the next reload.
            if (remainCount == 0)
                PendingJobs.Clear();
        }
        #endregion

        #region Overriden Methods

        #region OnViewLoaded()
        protected override void OnViewLoaded()
        {
            // Subscribed here and removed on unload, so a window that is hidden and shown again
            // refreshes its list.
            View.IsVisibleChanged += View_IsVisibleChanged;
            FetchPendingJobs().GetAwaiter().GetResult();
        }
        #endregion

        #region OnViewUnloaded()
        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();
            View.IsVisibleChanged -= View_IsVisibleChanged;
        }
        #endregion

        #endregion

        #region Methods

        #region View_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        private void View_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                FetchPendingJobs().GetAwaiter().GetResult();
        }
        #endregion

        #region ExecuteDetailsCommand(object arg)
        private void ExecuteDetailsCommand(object arg)
        {
            // arg must not be null; its string form is decompressed when DataStringHelper
            // recognises it as compressed, then shown as plain text.
            string message = arg.ToString();
            if (DataStringHelper.IsCompressed(message)) 
            {
                message = DataStringHelper.Decompress(message);
            }

            MessageBox.Show(message, "Package Detail Job", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
        #endregion
    }
}
