using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The stores page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardStoresView : IView
    {
    }
}
