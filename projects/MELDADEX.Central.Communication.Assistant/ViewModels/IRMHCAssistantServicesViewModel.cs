using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the services view.
    /// </summary>
    public interface IRMHCAssistantServicesViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
