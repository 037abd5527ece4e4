/*
 * The store wizard's steps, in order: welcome, store database, store, hub and security, output
 * gateway, services (the store's services step) and finish.
 */
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Central.Communication.Assistant.Views.Wizards;
using MELDADEX.Communication.Flash.Managers;

namespace MELDADEX.Central.Communication.Store.Wizard.ViewModels;

public class MELDEZOStoreWizardMainViewModel : MELDEZOWizardMainViewModel
{
    public MELDEZOStoreWizardMainViewModel(IRMHFlashConfigManager configManager, IRMHCWizardController controller) : base(configManager, controller)
    {
    }

    protected override void RegisterContents()
    {
        RegisterContent<IRMHCWizardWelcomeView>();
        RegisterContent<IRMHCWizardConnectionStringView>();
        RegisterContent<IRMHCWizardStoresView>();
        RegisterContent<IRMHCWizardHubConfigView>();
        RegisterContent<IRMHCWizardOutputConfigView>();
        RegisterContent<IRMHCWizardServicesConfigView>();
        RegisterContent<IRMHCWizardFinalizeView>();
    }
}
