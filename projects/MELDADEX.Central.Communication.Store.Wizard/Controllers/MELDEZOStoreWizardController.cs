/*
 * The store's setup wizard controller. The wizard edits a temp copy of the store's
 * MELDEZOStoreHub.config through the store config manager, and its finish step installs the store
 * services through a store controller for the main config. It registers the wizard's views and
 * view models as the store assistant's controller registers its own, and opens a window whose
 * ContainerRegion takes the wizard's main view, or, when asked to run silently, runs RunInSilent.
 */
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Central.Communication.Assistant.Views.Wizards;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Communication.Store.Wizard.ViewModels;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.MVVM.Managers;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Wizard.Controllers
{
    public class MELDEZOStoreWizardController : MELDEZOWizardController
    {
        public override IRMHFlashController FlashController => MELDEZOStoreController.Instance;

        public override IRMHFlashConfigManager ConfigManager => MELDEZOStoreConfigManager.Instance;

        public override string MainConfigFile => Constants.ConfigFile;

        protected override IRMHFlashController GetFlashController(string mainConfigFile)
        {
            var controller = new MELDEZOStoreController();
            controller.Initialize(NewControllerInitArgument(mainConfigFile));
            return controller;
        }

        /// <summary>
        /// After the base has written the temp config, the config manager loads it, so every step
        /// edits the temp copy; the store controller then starts on it as the store assistant's does.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            MELDEZOStoreConfigManager.Instance.Initialize(new MELDADEXFlashConfigManagerInitArgument { ConfigFile = TempConfigFile, Logger = MELDEZOLogger.Instance });
            var argument = NewControllerInitArgument(null);
            argument.IsServerSide = false;
            MELDEZOStoreController.Instance.Initialize(argument);
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            RegisterComponent<IRMHCWizardController>(this);
            RegisterComponent(MELDEZOStoreController.Instance as IRMHFlashController);
            RegisterComponent(MELDEZOStoreConfigManager.Instance as IRMHFlashConfigManager);
            RegisterLazyComponent<IRMHCWizardMainView, MELDEZOWizardMainView>();
            RegisterLazyComponent<IRMHCWizardMainViewModel, MELDEZOStoreWizardMainViewModel>();
            RegisterLazyComponent<IRMHCWizardWelcomeView, MELDEZOWizardWelcomeView>();
            RegisterLazyComponent<IRMHCWizardWelcomeViewModel, MELDEZOWizardWelcomeViewModel>();
            RegisterLazyComponent<IRMHCWizardConnectionStringView, MELDEZOWizardConnectionStringView>();
            RegisterLazyComponent<IRMHCWizardConnectionStringViewModel, MELDEZOWizardConnectionStringViewModel>();
            RegisterLazyComponent<IRMHCWizardStoresView, MELDEZOWizardStoresView>();
            RegisterLazyComponent<IRMHCWizardStoresViewModel, MELDEZOWizardStoresViewModel>();
            RegisterLazyComponent<IRMHCWizardHubConfigView, MELDEZOWizardHubConfigView>();
            RegisterLazyComponent<IRMHCWizardHubConfigViewModel, MELDEZOWizardHubConfigViewModel>();
            RegisterLazyComponent<IRMHCWizardOutputConfigView, MELDEZOWizardOutputConfigView>();
            RegisterLazyComponent<IRMHCWizardOutputConfigViewModel, MELDEZOWizardOutputConfigViewModel>();
            RegisterLazyComponent<IRMHCWizardServicesConfigView, MELDEZOWizardServicesConfigView>();
            RegisterLazyComponent<IRMHCWizardServicesConfigViewModel, MELDEZOStoreWizardServicesConfigViewModel>();
            RegisterLazyComponent<IRMHCWizardFinalizeView, MELDEZOWizardFinalizeView>();
            RegisterLazyComponent<IRMHCWizardFinalizeViewModel, MELDEZOWizardFinalizeViewModel>();
        }

        /// <summary>
        /// The window is made first so that it is the application's MainWindow, which the steps use.
        /// </summary>
        protected override DependencyObject OpenShell()
        {
            var region = new ContentControl();
            ViewManager.SetRegionName(region, "ContainerRegion");
            var shell = new Window { Title = Strings.Wizard_Title_CentralClientWizard, Content = region, Width = 800, Height = 600, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            if (IsRunSilent)
            {
                RunInSilent();
                return shell;
            }

            ViewManager.ActiveView(ServiceProvider.GetService<IRMHCWizardMainView>());
            shell.Show();
            return shell;
        }

        private static MELDADEXFlashControllerInitArgument NewControllerInitArgument(string configFile)
        {
            return new MELDADEXFlashControllerInitArgument
            {
                ConfigFile = configFile,
                Logger = MELDEZOLogger.Instance,
                LogFolder = Constants.LogFolder,
                VaultFolder = Constants.VaultFolder,
                SslCertFolder = Constants.SslCertFolder,
            };
        }
    }
}
