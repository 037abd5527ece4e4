using MELDADEX.Central.Communication.Models;
using MELDADEX.Framework.UI.MVVM;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard
{
    /// <summary>
    /// Interface for dashboard widget view models.
    /// </summary>
    public interface IDashboardWidgetViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the dashboard view model.
        /// </summary>
        /// <value>The dashboard view model.</value>
        IRMHCAssistantDashboardViewModel Dashboard { get; set; }

        /// <summary>
        /// Notifies that the dashboard data has changed.
        /// </summary>
        /// <param name="dashboardData">The dashboard data.</param>
        /// <returns>A Task representing the asynchronous operation.</returns>
        Task NotifyDataChanged(MELDEZODashboardDataPackage dashboardData);
    }
}
