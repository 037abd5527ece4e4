using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the settings view.
    /// </summary>
    public interface IRMHCAssistantSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
