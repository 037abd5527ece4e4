using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the hub and security page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardHubConfigViewModel : IRMHCWizardContentViewModel
    {
    }
}
