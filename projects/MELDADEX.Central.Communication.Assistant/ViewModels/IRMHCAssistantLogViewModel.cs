using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the log view.
    /// </summary>
    public interface IRMHCAssistantLogViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
