using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the diagnostic view.
    /// </summary>
    public interface IRMHCAssistantDiagnosticViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
