using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the event viewer view.
    /// </summary>
    public interface IRMHCAssistantEventViewerViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
