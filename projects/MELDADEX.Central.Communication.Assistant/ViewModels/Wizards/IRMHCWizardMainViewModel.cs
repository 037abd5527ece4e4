using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    /// <summary>
    /// The view model of the main view of the setup wizard.
    /// </summary>
    public interface IRMHCWizardMainViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
