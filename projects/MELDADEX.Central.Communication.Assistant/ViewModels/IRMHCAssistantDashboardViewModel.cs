using MELDADEX.Framework.UI.MVVM;
using System.ComponentModel;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// Interface for the MELDEZOAssistantDashboardViewModel.
    /// Defines the contract for the dashboard view model functionality.
    /// </summary>
    public interface IRMHCAssistantDashboardViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Reloads the dashboard data, optionally showing the progress indicator.
        /// </summary>
        /// <param name="showIndicator">Whether to show the progress indicator.</param>
        void ReloadDashboardData(bool showIndicator);

        /// <summary>
        /// Reloads the dashboard data.
        /// </summary>
        void ReloadDashboardData();

        /// <summary>
        /// Starts the service.
        /// </summary>
        void OnStartService();

        /// <summary>
        /// Stops the service.
        /// </summary>
        void OnStopService();
    }
}
