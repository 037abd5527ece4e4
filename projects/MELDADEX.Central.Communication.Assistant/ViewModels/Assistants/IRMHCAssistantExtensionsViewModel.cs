using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Assistants
{
    /// <summary>
    /// The view model of the extensions view.
    /// </summary>
    public interface IRMHCAssistantExtensionsViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
