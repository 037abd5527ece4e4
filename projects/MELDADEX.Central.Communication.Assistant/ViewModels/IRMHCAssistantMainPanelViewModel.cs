using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the main panel view.
    /// </summary>
    public interface IRMHCAssistantMainPanelViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
