using System.Windows;
using MELDADEX.Central.Communication.Assistant.Base;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the view model for the welcome wizard.
/// </summary>
public class MELDEZOWizardWelcomeViewModel : MELDEZOWizardViewModelBase, IRMHCWizardWelcomeViewModel
{
    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOWizardWelcomeViewModel"/> class.
    /// </summary>
    public MELDEZOWizardWelcomeViewModel()
    {
        this.Title = (string)Application.Current.TryFindResource("Wizard_Title_Welcome");
    }

    #endregion
}
