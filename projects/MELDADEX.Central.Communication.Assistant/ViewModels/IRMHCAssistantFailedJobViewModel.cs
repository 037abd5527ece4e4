using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the failed jobs view.
    /// </summary>
    public interface IRMHCAssistantFailedJobViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
