/*
 * Store-side assistant controller, kept as a lazily created singleton. OnInitialize starts
 * components in dependency order: the logger, then the store controller, then the assistant
 * context built from the controller's config and vault, then extensions. RegisterComponents
 * exposes those singletons and the store view models under the shared assistant interfaces.
 * OpenShell shows the main window, then either activates the main panel or tells the user to rerun
 * setup and shuts down.
 */
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Assistant.Components;
using MELDADEX.Central.Communication.Store.Assistant.ViewModels;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.MVVM.Managers;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Assistant.Controllers
{
    public class MELDEZOStoreAssistantController : MELDEZOAssistantController
    {
        private static MELDEZOStoreAssistantController instance;
        public static MELDEZOStoreAssistantController Instance
        {
            get
            {
                if (instance == null) { instance = new MELDEZOStoreAssistantController(); }
                return instance;
            }
        }
        private const string GlobalMutexName = "Global\\MELDEZOStoreAssistant";
        /// <summary>
        /// Returns the store context singleton, so base-class code working through
        /// MELDEZOAssistantContext gets the store subclass.
        /// </summary>
        public override MELDEZOAssistantContext AssistantContext => MELDEZOStoreAssistantContext.Instance;

        public override string ExtensionConfigFolder => Constants.ExtensionConfigFolder;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The logger is initialized first because the store controller and the context both
            // receive MELDEZOLogger.Instance as their logger.
            MELDEZOLogger.Instance.Initialize(new MELDADEXLoggerInitArgument()
            {
                SourceName = "MELDEZO Store Assistant",
                Folder = Constants.LogFolder,
                FileName = "MELDEZOStoreAssistant",
            });
            // IsServerSide false marks this process as not being the server side of the messaging
            // stack.
            MELDEZOStoreController.Instance.Initialize(new MELDADEXFlashControllerInitArgument()
            {
                Logger = MELDEZOLogger.Instance,
                LogFolder = Constants.LogFolder,
                VaultFolder = Constants.VaultFolder,
                SslCertFolder = Constants.SslCertFolder,
                IsServerSide = false,
            });
            // Must follow the controller's initialization, because HubConfig and VaultManager are
            // read from it here. The context's own OnInitialize also reads MELDEZOStoreConfigManager
            // for the licence settings.
            MELDEZOStoreAssistantContext.Instance.Initialize(new MELDADEXFlashContextInitArgument()
            {
                Logger = MELDEZOLogger.Instance,
                HubConfig = MELDEZOStoreController.Instance.ConfigManager.HubConfig,
                VaultManager = MELDEZOStoreController.Instance.VaultManager
            });

            // Extensions load last, once logging, the controller and the context all exist.
            LoadExtensions();
        }

        protected override DependencyObject OpenShell()
        {
            // The shell is shown before the install check, so it appears even when setup turns out
            // to be incomplete.
            Shell shell = new Shell();
            shell.Show();
            // The install is valid only when the service check passes and the database yields a
            // non-empty hub URL. && short-circuits, so the database is not queried when the
            // service check fails.
            bool isValidInstall = CheckServiceInstalled() && !string.IsNullOrEmpty(GetHubURLFromDataBase());
            if (!isValidInstall)
            {
                System.Windows.MessageBox.Show(MELDADEX.Central.Communication.Resources.Strings.Message_ReRunWizard,
                    MELDADEX.Central.Communication.Resources.Strings.App_Title_CentralClient,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown is only requested here. The shell is still returned because the
                // override must return a DependencyObject.
                System.Windows.Application.Current.Shutdown();
                return shell;
            }

            ViewManager.ActiveView(ServiceProvider.GetService<IRMHCAssistantMainPanelView>());
            return shell;
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            // Each singleton is registered under the interface that consumers look up, so every
            // lookup returns the same shared instance. The context is registered twice, as
            // IRMHFlashContext and as MELDEZOAssistantContext.
            RegisterComponent(MELDEZOStoreController.Instance as IRMHFlashController);
            RegisterComponent(MELDEZOStoreAssistantContext.Instance as IRMHFlashContext);
            RegisterComponent(MELDEZOStoreAssistantContext.Instance as MELDEZOAssistantContext);
            RegisterComponent(MELDEZOStoreConfigManager.Instance as IRMHFlashConfigManager);
            // These map base assistant interfaces to store-specific view models. The licence
            // view (v2) and its view model use the shared assistant implementations.
            RegisterLazyComponent<IRMHCAssistantMainPanelViewModel, MELDEZOStoreAssistantMainPanelViewModel>();
            RegisterLazyComponent<IRMHCAssistantDashboardViewModel, MELDEZOStoreAssistantDashboardViewModel>();
            RegisterLazyComponent<IRMHCAssistantSettingsViewModel, MELDEZOStoreAssistantSettingsViewModel>();
            RegisterLazyComponent<IRMHCAssistantEventViewerViewModel, MELDEZOStoreAssistantEventViewerViewModel>();
            RegisterLazyComponent<IRMHCAssistantLicenseView2, MELDEZOAssistantLicenseView2>();
            RegisterLazyComponent<IRMHCAssistantLicenseViewModel2, MELDEZOAssistantLicenseViewModel2>();
            RegisterComponent(MELDEZOStoreLicense.Instance as IRMHCLicense);
        }
    }
}
