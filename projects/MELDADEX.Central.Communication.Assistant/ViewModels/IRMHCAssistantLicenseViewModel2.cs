using System.ComponentModel;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the licence view.
    /// </summary>
    public interface IRMHCAssistantLicenseViewModel2 : IViewModel, INotifyPropertyChanged
    {
    }
}
