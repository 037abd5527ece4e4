using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The welcome page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardWelcomeView : IView
    {
    }
}
