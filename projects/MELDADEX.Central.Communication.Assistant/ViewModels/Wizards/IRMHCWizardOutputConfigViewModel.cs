using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the output gateway page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardOutputConfigViewModel : IRMHCWizardContentViewModel
    {
    }
}
