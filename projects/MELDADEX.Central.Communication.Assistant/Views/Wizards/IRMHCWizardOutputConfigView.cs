using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The output gateway page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardOutputConfigView : IView
    {
    }
}
