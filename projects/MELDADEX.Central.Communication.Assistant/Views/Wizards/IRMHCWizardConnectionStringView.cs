using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// The database connection page of the setup wizard.
    /// </summary>
    public interface IRMHCWizardConnectionStringView : IView
    {
    }
}
