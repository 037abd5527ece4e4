/*
 * Builds the navigation menu, switches the displayed view when an item is chosen, and polls the
 * hub service's hosting status on a timer. The constructor creates the timer but does not start
 * it. OnViewLoaded starts it, shows the dashboard and polls once at once. Each menu item carries
 * the shared command, which resolves a view by type and hands it to ViewManager. A change handler
 * keeps a single item selected. License changes update isActiveLicense and then call
 * UpdateMenuItems, an empty hook for derived classes.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Timers;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantMainPanelViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantMainPanelViewModel
    {
        private readonly Timer refreshTimer;
        private UICommand mainMenuItemCommand;
        private ObservableRangeCollection<MELDADEXMenuItem> menuItems = new ObservableRangeCollection<MELDADEXMenuItem>();
        private string version;
        private ServiceControllerStatus hubServiceStatus;
        private string licenseStatus = string.Empty;
        protected bool isActiveLicense = false;

        public MELDEZOAssistantMainPanelViewModel() : base()
        {
            BuildMenuItems();
            LoadCurrentSettings();
            // With AutoReset the timer fires every interval until it is stopped. Elapsed runs on a
            // thread-pool thread, so HubServiceStatus is set off the UI thread.
            refreshTimer = new Timer(AssistantContext.HostingStatusRefreshInterval);
            refreshTimer.Elapsed += RefreshTimer_Elapsed;
            refreshTimer.AutoReset = true;
        }

        public string Version
        {
            get
            {
                // Read once from the product version of the running assembly's file and then
                // cached. A blank result is read again on the next get.
                if (string.IsNullOrWhiteSpace(version))
                {
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    version = fileVersionInfo.ProductVersion;
                }

                return version;
            }
        }

        public ServiceControllerStatus HubServiceStatus
        {
            get => hubServiceStatus;
            set => SetProperty(ref hubServiceStatus, value);
        }

        public string LicenseStatus
        {
            get => licenseStatus;
            set => SetProperty(ref licenseStatus, value);
        }

        public ObservableRangeCollection<MELDADEXMenuItem> MenuItems => menuItems;

        public UICommand MainMenuItemCommand
        {
            get
            {
                if (mainMenuItemCommand == null)
                {
                    mainMenuItemCommand = new UICommand(ExecuteMainMenuItemCommand, CanExecuteMainMenuItemCommand);
                }

                return mainMenuItemCommand;
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            var view = ServiceProvider.Instance.GetService<IRMHCAssistantDashboardView>();
            if (view != null)
            {
                ViewManager.ActiveView(view);
            }
            UpdateMenuItems();
            refreshTimer.Start();
            // Called directly so the status shows at once instead of after the first interval. The
            // null event args are never read.
            RefreshTimer_Elapsed(this, null);
        }

        protected override void OnLicenseChanged(EventArgs args)
        {
            // Set before the base handler runs, so overrides of UpdateMenuItems see the new value.
            this.isActiveLicense = this.License.GetLicense() != null;
            base.OnLicenseChanged(args);
            UpdateMenuItems();
        }

        protected virtual void UpdateMenuItems() { }

        protected virtual void BuildMenuItems()
        {
            BuildMenuItem(Strings.Dashboard, typeof(IRMHCAssistantDashboardView));
            BuildMenuItem(Strings.Settings, typeof(IRMHCAssistantSettingsView));
            BuildMenuItem(Strings.Log, typeof(IRMHCAssistantLogView));
            BuildMenuItem(Strings.EventViewer, typeof(IRMHCAssistantEventViewerView));
            BuildMenuItem(Strings.FailedJob, typeof(IRMHCAssistantFailedJobView));
            // Extensions is added only when the context holds at least one extension, so the menu
            // has five or six items.
            if (AssistantContext.Extensions.Count > 0)
            {
                BuildMenuItem(Strings.Extensions, typeof(IRMHCAssistantExtensionsView));
            }
        }

        protected virtual void BuildMenuItem(string header, Type viewType)
        {
            // Every item shares MainMenuItemCommand, and that command acts only when its parameter
            // is a Type.
            var newMenu = new MELDADEXMenuItem(header, MainMenuItemCommand, viewType);
            newMenu.PropertyChanged += MenuItem_PropertyChanged;
            MenuItems.Add(newMenu);
        }

        private void MenuItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is MELDADEXMenuItem mi)
            {
                // When an item becomes selected, every item with a different Header is deselected.
                // Those changes raise this handler again with IsSelected false, so they do
                // nothing. Items are matched by Header text, not by reference.
                if (e.PropertyName == nameof(MELDADEXMenuItem.IsSelected) && mi.IsSelected)
                {
                    foreach (var meldadexMenuItem in MenuItems)
                    {
                        if (meldadexMenuItem.Header != mi.Header)
                        {
                            meldadexMenuItem.IsSelected = false;
                        }
                    }
                }
            }
        }

        protected virtual void ExecuteMainMenuItemCommand(object obj)
        {
            // A parameter that is not a Type, or a type that does not resolve to an IView, is
            // ignored. Any exception while resolving or activating the view is swallowed, and the
            // current view stays in place.
            if (!(obj is Type viewType)) return;
            try
            {
                if (!(ServiceProvider.Instance.GetService(viewType) is IView view)) return;
                ViewManager.ActiveView(view);
            }
            catch
            {
                // Suppress
            }
        }

        protected virtual bool CanExecuteMainMenuItemCommand(object arg)
        {
            return true;
        }

        private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Takes the first sub-service whose type is Hub. If there is none or its status is
            // null, the status reads Stopped.
            HubServiceStatus = AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEX.Communication.Flash.Enums.MELDADEXFlashServiceType.Hub)?.HostingStatus ?? ServiceControllerStatus.Stopped;
        }
    }
}
