using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the services page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardServicesConfigViewModel : IRMHCWizardContentViewModel
    {
    }
}
