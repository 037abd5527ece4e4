using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The main view of the setup wizard.
    /// </summary>
    public interface IRMHCWizardMainView : IView
    {
    }
}
