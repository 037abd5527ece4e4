/*
 * Main panel view model for the store assistant. It adds a License menu item, keeps that item
 * usable when no licence is active, and receives licence status text from App. UpdateMenuItems
 * recomputes isActiveLicense, refreshes the can-execute state of every menu command and switches
 * to the License view when the licence is not active.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantMainPanelViewModel : MELDEZOAssistantMainPanelViewModel
    {
        /// <summary>
        /// Registering in the constructor means any status App cached earlier is pushed to this
        /// instance immediately. Because App keeps one static reference, only the most recently
        /// constructed instance receives later updates.
        /// </summary>
        public MELDEZOStoreAssistantMainPanelViewModel() : base()
        {
            // Register this instance with App for status updates
            App.SetMainPanelViewModel(this);
        }

        /// <summary>
        /// Updates the license status message in the UI
        /// </summary>
        public void UpdateLicenseStatus(string message)
        {
            LicenseStatus = message ?? string.Empty;
        }

        protected override void BuildMenuItems()
        {
            base.BuildMenuItems();

            this.BuildMenuItem(Strings.License, typeof(IRMHCAssistantLicenseView2));
        }

        /// <summary>
        /// A null argument or an active licence leaves the decision to the base class. Without an
        /// active licence, only the License view type can run and every other item is disabled.
        /// </summary>
        protected override bool CanExecuteMainMenuItemCommand(object arg)
        {
            var type = arg as Type;

            // Only provide special handling for License menu item
            if (type == null || isActiveLicense)
                return base.CanExecuteMainMenuItemCommand(arg);

            // Allow License tab even if no active license
            if (type?.Name == nameof(IRMHCAssistantLicenseView2))
                return true;

            return false;
        }

        protected override void UpdateMenuItems()
        {
            // Both a local licence and a licence manager are needed. When online, the licence is
            // active only if GetLicense returns non-null. When offline, having the local licence
            // is enough.
            var l = this.License.GetLocalLicense();
            var lm = this.License.GetLicenseManager();

            if (l != null && lm != null)
            {
               if(lm.IsOnline(false))
                    isActiveLicense = this.License.GetLicense() != null;
                else
                    isActiveLicense = true;
            }
            else
            {
                isActiveLicense = false;
            }

            // Update command can execute and auto-open License tab if needed
            foreach (var item in this.MenuItems)
            {
                item.Command.NotifyCanExecuteChanged();

                // The header is compared with Strings.License, the same text used when the License
                // item is built. The matching view is resolved from the service provider and
                // skipped if none is registered.
                if (item.Header == Strings.License && !isActiveLicense)
                {
                    var view = ServiceProvider.Instance.GetService(item.CommandParameter as Type) as IView;
                    if (view == null)
                        continue;

                    // Select License tab when no active license
                    ViewManager.ActiveView(view);
                }
            }
        }
    }
}
