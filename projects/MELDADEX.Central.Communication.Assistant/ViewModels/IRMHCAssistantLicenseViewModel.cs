using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the v1 licence view.
    /// </summary>
    public interface IRMHCAssistantLicenseViewModel : IViewModel, INotifyPropertyChanged
    {
    }
}
