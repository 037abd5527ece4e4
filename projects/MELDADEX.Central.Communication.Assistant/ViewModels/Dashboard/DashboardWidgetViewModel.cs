using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;

/// <summary>
/// Represents the abstract view model for the Dashboard's widgets.
/// </summary>
public abstract class DashboardWidgetViewModel : ViewModelBase, IDashboardWidgetViewModel
{
    #region Private Fields

    private MELDEZODashboardDataPackage dashboardData;
    private MELDEZOAssistantContext assistantContext;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the target dashboard data package
    /// </summary>
    public MELDEZODashboardDataPackage DashboardData
    {
        get => this.dashboardData;
        set => this.SetProperty(ref this.dashboardData, value);
    }

    /// <summary>
    /// Gets the instance of <see cref="MELDEZOAssistantContext" /> that manage the assistant context.
    /// </summary>
    public MELDEZOAssistantContext AssistantContext
    {
        get
        {
            this.assistantContext ??= this.ServiceProvider.GetService<MELDEZOAssistantContext>();
            return this.assistantContext;
        }
    }

    /// <summary>
    /// Gets or sets the instance of the parent view model that hosting data and control system for dashboard.
    /// </summary>
    public IRMHCAssistantDashboardViewModel Dashboard { get; set; }

    /// <summary>
    /// Gets a value that indicates whether the service is running.
    /// </summary>
    public bool IsServiceRunning
    {
        get
        {
            // Use the first found service instance only for access the current service status
            MELDADEXFlashSubServiceStatus status = this.AssistantContext.SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType is MELDADEXFlashServiceType.Hub);
            if (status is null)
            {
                return false;
            }

            return status.HostingStatus is ServiceControllerStatus.Running;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Notify the widget about the Dashboard data changed.
    /// </summary>
    /// <param name="dashboardData">The instance of <see cref="MELDEZODashboardDataPackage"/> that represent the data base of the Dashboard.</param>
    public async Task NotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
    {
        try
        {
            await this.OnNotifyDataChanged(dashboardData);
        }
        catch (Exception ex)
        {
            this.AssistantContext?.Logger?.Error(ex);
        }
    }

    /// <inheritdoc cref="NotifyDataChanged(MELDEZODashboardDataPackage)" />
    protected virtual Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
    {
        this.DashboardData = dashboardData;
        return Task.CompletedTask;
    }

    #endregion
}
