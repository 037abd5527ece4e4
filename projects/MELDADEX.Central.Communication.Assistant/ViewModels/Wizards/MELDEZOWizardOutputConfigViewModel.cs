/*
 * Sets the output configuration step's title and description from Strings. Its validation adds no
 * rule of its own and passes whenever HasErrors is false, so only errors recorded elsewhere can
 * block this step.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Converters;
using MELDADEX.Central.Communication.Resources;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the view model for the Output config.
/// </summary>
public class MELDEZOWizardOutputConfigViewModel : MELDEZOWizardViewModelBase, IRMHCWizardOutputConfigViewModel
{
    #region Constructors

    public MELDEZOWizardOutputConfigViewModel()
    {
        this.Title = Strings.Wizard_Title_OutputConfig;
        this.Description = Strings.Wizard_Description_OutputConfig;
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    protected override bool OnValidate()
    {
        _ = new DestinationNameConverter();
        return !this.HasErrors;
    }
    #endregion
}
