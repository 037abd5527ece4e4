using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The services page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardServicesConfigView : IView
    {
    }
}
