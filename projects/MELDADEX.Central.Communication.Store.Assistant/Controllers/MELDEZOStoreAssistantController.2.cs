/*
 * Starts the store assistant and decides which screen it opens under the licence. OnInitialize
 * runs in a fixed order: logger, store controller, context, licence and then extensions, because
 * each step reads what the one before it set up. OpenShell shows the shell and then chooses the
 * view. If the service or hub URL is missing, it shuts down. If a licence exists it opens the main
 * panel, after an online check when the manager is online. If there is no licence it opens the
 * licence screen. An exit handler releases the local licence, and RegisterComponents maps
 * interfaces to the shared singletons and to lazily built types.
 */
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Assistant.Components;
using MELDADEX.Central.Communication.Store.Assistant.ViewModels;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.MVVM.Managers;
using LicenseSpring;
using System;
using System.Windows;
using MELDADEX.Framework.UI.MVVM;
using MELDEZOResources = MELDADEX.Central.Communication.Resources;

namespace MELDADEX.Central.Communication.Store.Assistant.Controllers
{
    public class MELDEZOStoreAssistantController : MELDEZOAssistantController
    {
        #region Members

        /// <summary>
        /// Passed to the licence setup as its mutex name; the Windows "Global\" prefix puts it in
        /// the machine-wide namespace rather than the session one.
        /// </summary>
        private const string GlobalMutexName = @"Global\MELDEZOStoreAssistant";
        private static MELDEZOStoreAssistantController instance;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access; every later call returns that same object.
        /// </summary>
        public static MELDEZOStoreAssistantController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MELDEZOStoreAssistantController();
                }

                return instance;
            }
        }

        /// <summary>
        /// Hands the base class the store-specific context singleton, so shared assistant code
        /// works on the store's settings.
        /// </summary>
        public override MELDEZOAssistantContext AssistantContext
        {
            get
            {
                return MELDEZOStoreAssistantContext.Instance;
            }
        }

        public override string ExtensionConfigFolder
        {
            get
            {
                return Constants.ExtensionConfigFolder;
            }
        }
        #endregion

        #region Life Scycle Methods

        protected override void OnInitialize()
        {
            // Base initialisation runs before any of the store-specific setup below.
            base.OnInitialize();

            MELDADEXLoggerInitArgument loggerArgument = new MELDADEXLoggerInitArgument()
            {
                SourceName = "MELDEZO Store Assistant",
                Folder = Constants.LogFolder,
                FileName = "MELDEZOStoreAssistant"
            };
            // The logger comes first because the controller and licence arguments below both take
            // MELDEZOLogger.Instance.
            MELDEZOLogger.Instance.Initialize(loggerArgument);

            MELDEZOStoreController storeController = MELDEZOStoreController.Instance;
            storeController.Initialize(new MELDADEXFlashControllerInitArgument()
            {
                Logger = MELDEZOLogger.Instance,
                LogFolder = Constants.LogFolder,
                VaultFolder = Constants.VaultFolder,
                SslCertFolder = Constants.SslCertFolder,
                IsServerSide = false,
            });

            // Must follow the controller's Initialize, since it reads HubConfig and VaultManager
            // from the controller.
            MELDEZOStoreAssistantContext.Instance.Initialize(new MELDADEXFlashContextInitArgument()
            {
                HubConfig = MELDEZOStoreController.Instance.ConfigManager.HubConfig,
                VaultManager = MELDEZOStoreController.Instance.VaultManager
            });

            // Depends on the context being initialised, because it reads the ApiKey and SharedKey
            // from LicenseSetting.
            this.HandleLicenseSpring();

            this.LoadExtensions();
        }

        protected override DependencyObject OpenShell()
        {
            Shell shell = new Shell();

            // Either value may be null; if so, the final else below sends the user to the licence
            // screen.
            var lic = MELDEZOStoreLicense.Instance.GetLocalLicense();
            var licenseManager = MELDEZOStoreLicense.Instance.GetLicenseManager();

            // Subscribed before any Shutdown call below, so the licence is still released when
            // startup aborts.
            Application.Current.Exit += this.Application_Exit;
            shell.Show();

            // Evaluation stops at the first failing test, so the hub URL is only looked up when
            // the service check passes.
            if (!this.CheckServiceInstalled() || string.IsNullOrEmpty(this.GetHubURLFromDataBase()))
            {
                MessageBox.Show(MELDEZOResources.Strings.Message_ReRunWizard, MELDEZOResources.Strings.App_Title_CentralClient, MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
            //License is good
            else if (lic != null && licenseManager != null)
            {
                //Check for offline license
                if (!licenseManager.IsOnline(false))
                {
                    // When the manager reports it is not online, the online check is skipped and
                    // the main panel opens straight away.
                    ViewManager.ActiveView(this.ServiceProvider.GetService<IRMHCAssistantMainPanelView>());
                    return shell;
                }

                try
                {
                    // Any failure of the check surfaces as an exception, which the catch block
                    // sorts into a message and an outcome.
                    lic.Check(null);
                    ViewManager.ActiveView(this.ServiceProvider.GetService<IRMHCAssistantMainPanelView>());
                }
                catch (Exception ex)
                {
                    // A floating seat limit gets the localised text; any other exception shows its
                    // own message. If that message is empty, nothing is shown and no view is
                    // activated.
                    string txt = "";

                    if (ex is MaxFloatingReachedException)
                    {
                        txt = MELDEZOResources.Strings.License_Exceeded_The_Max_Simultaneous_User;
                    }
                    else
                    {
                        txt = ex.Message;
                    }

                    if (!String.IsNullOrEmpty(txt))
                    {
                        MessageBox.Show(txt, MELDEZOResources.Strings.License_Message_Title);
                        // A disabled, inactive or deleted licence leads to the licence screen; any
                        // other failure closes the application.
                        if (ex is LicenseDisabledException || ex is LicenseInactiveException || ex is LicenseDeletedException)
                        {
                            ViewManager.ActiveView(this.ServiceProvider.GetService<IRMHCAssistantLicenseView2>(), "ContainerRegion");
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
            else
            {
                ViewManager.ActiveView(this.ServiceProvider.GetService<IRMHCAssistantLicenseView2>(), "ContainerRegion");
            }

            return shell;
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();

            // The same singletons are registered under several interfaces, so every consumer
            // shares one controller, context and config state.
            this.RegisterComponent<IRMHFlashController>(MELDEZOStoreController.Instance);
            this.RegisterComponent<IRMHFlashContext>(MELDEZOStoreAssistantContext.Instance);
            this.RegisterComponent<MELDEZOAssistantContext>(MELDEZOStoreAssistantContext.Instance);
            this.RegisterComponent<IRMHFlashConfigManager>(MELDEZOStoreConfigManager.Instance);
            // Lazy registrations are only built when first requested.
            this.RegisterLazyComponent<IRMHCAssistantMainPanelViewModel, MELDEZOStoreAssistantMainPanelViewModel>();
            this.RegisterLazyComponent<IRMHCAssistantDashboardViewModel, MELDEZOStoreAssistantDashboardViewModel>();
            this.RegisterLazyComponent<IRMHCAssistantSettingsViewModel, MELDEZOStoreAssistantSettingsViewModel>();
            this.RegisterLazyComponent<IRMHCAssistantEventViewerViewModel, MELDEZOStoreAssistantEventViewerViewModel>();
            this.RegisterLazyComponent<IRMHCAssistantLicenseView2, MELDEZOAssistantLicenseView2>();
            this.RegisterLazyComponent<IRMHCAssistantLicenseViewModel2, MELDEZOAssistantLicenseViewModel2>();
            this.RegisterComponent<IRMHCLicense>(MELDEZOStoreLicense.Instance);
        }

        #endregion

        #region Other Methods

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            var lic = MELDEZOStoreLicense.Instance.GetLocalLicense();
            if (lic != null)
            {
                // Passes false to the LicenseSpring release on every exit path, including the
                // shutdowns in OpenShell.
                lic.Release(false);
            }
        }

        private void HandleLicenseSpring()
        {
            MELDADEXLicenseSpringInitArgument licenseSpringArgument = new MELDADEXLicenseSpringInitArgument()
            {
                ApiKey = MELDEZOStoreAssistantContext.Instance.LicenseSetting.ApiKey,
                SharedKey = MELDEZOStoreAssistantContext.Instance.LicenseSetting.SharedKey,
                ProductCode = Constants.ProductCode,
                LicenseFilePath = Constants.LicensingAppFolder,
                Logger = MELDEZOLogger.Instance,
                MutexName = GlobalMutexName,
            };
            MELDEZOStoreLicense.Instance.Initialize(licenseSpringArgument);

            //Get config
            var config = MELDEZOStoreLicense.Instance.GetConfiguration();

            // When an instance name is set, it is appended to the hardware ID so each named
            // instance on one machine reports a distinct ID, e.g. "ABC" with "Store2" becomes
            // "ABC_Store2".
            if (!String.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
            {
                config.ExtendedOptions.HardwareID = config.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
            }
        }

        #endregion
    }
}
