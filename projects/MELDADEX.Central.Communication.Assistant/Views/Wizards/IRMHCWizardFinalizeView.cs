using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The finish page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardFinalizeView : IView
    {
    }
}
