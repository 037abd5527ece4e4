using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the database connection page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardConnectionStringViewModel : IRMHCWizardContentViewModel
    {
    }
}
