using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The hub and security page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardHubConfigView : IView
    {
    }
}
