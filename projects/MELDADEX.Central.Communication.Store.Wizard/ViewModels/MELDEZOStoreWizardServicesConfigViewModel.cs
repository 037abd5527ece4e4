/*
 * Store variant of the wizard's services-configuration view model; it overrides only IsClientApp,
 * to true, inheriting everything else.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

namespace MELDADEX.Central.Communication.Store.Wizard.ViewModels;

public class MELDEZOStoreWizardServicesConfigViewModel : MELDEZOWizardServicesConfigViewModel
{
    public MELDEZOStoreWizardServicesConfigViewModel()
    {

    }

    #region WIZARD

    #region BINDING PROPERTIES

    #region PUBLIC

    public override bool IsClientApp => true;

    #endregion

    #endregion

    #endregion
}
