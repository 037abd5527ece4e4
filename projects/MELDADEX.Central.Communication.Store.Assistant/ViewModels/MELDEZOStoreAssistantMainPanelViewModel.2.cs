/*
 * Main panel view model that adds a License menu entry and gates menu commands on license state;
 * UpdateMenuItems recomputes isActiveLicense, refreshes every command's CanExecute, and opens the
 * license view while inactive.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;
using System;


namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantMainPanelViewModel : MELDEZOAssistantMainPanelViewModel
    {
        public MELDEZOStoreAssistantMainPanelViewModel()
        {
        }
        protected override void BuildMenuItems()
        {
            // Base items come first, then the License entry, whose command parameter is the
            // license view type.
            base.BuildMenuItems();
            BuildMenuItem(Strings.License, typeof(IRMHCAssistantLicenseView2));
        }

        protected override bool CanExecuteMainMenuItemCommand(object arg)
        {
            // While the license is inactive, a Type argument is allowed only if its name is
            // exactly IRMHCAssistantLicenseView; null or non-Type arguments fall through to the
            // base rule.
            var type = arg as Type;

            if (type != null && isActiveLicense == false)
            {
                if (type?.Name == "IRMHCAssistantLicenseView")
                {
                    return true;
                }
                return false;
            }
            return base.CanExecuteMainMenuItemCommand(arg);
        }

        protected override void UpdateMenuItems()
        {
            var localLicense = ((IRMHLicenseSpring)License).GetLocalLicense();
            var licenseManager = ((IRMHLicenseSpring)License).GetLicenseManager();

            // Without both a local license and a manager the license is inactive; offline, the
            // local license alone counts as active.
            if (localLicense != null && licenseManager != null)
            {
                if (licenseManager.IsOnline(false))
                {                  
                   isActiveLicense = ((IRMHLicenseSpring)License).GetLicense() != null;
                }
                else
                {
                    isActiveLicense = true;
                }
            }
            else
            {
                isActiveLicense = false;
            }

            foreach (var i in this.MenuItems)
            {              
                ((UICommand)i.Command).NotifyCanExecuteChanged();
                if (i.Header == Strings.License && isActiveLicense == false)
                {
                    // Views that the service provider does not resolve are skipped.
                    var view = ServiceProvider.Instance.GetService(i.CommandParameter as Type) as IView; if (view == null) continue;
                    ViewManager.ActiveView(view);
                }
            }
        }
    }
}
