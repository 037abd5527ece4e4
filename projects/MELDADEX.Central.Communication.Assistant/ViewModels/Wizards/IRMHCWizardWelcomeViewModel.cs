using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the welcome page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardWelcomeViewModel : IRMHCWizardContentViewModel
    {
    }
}
