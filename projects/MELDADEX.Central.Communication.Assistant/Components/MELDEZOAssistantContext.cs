/*
 * Extends the Flash context with assistant state: the loaded extension list, a logger taken from
 * the init argument, a running check for the hub service, and refresh intervals.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Logger;

namespace MELDADEX.Central.Communication.Assistant.Components;

public class MELDEZOAssistantContext : MELDADEXFlashContext
{
    public List<ExtensionModel> Extensions { get; set; } = new();

    public IRMHLogger Logger => InitArgument.Logger;

    /// <summary>
    /// True only when the first sub-service of Hub type reports Running. A missing hub, or any
    /// other status such as StartPending, gives false.
    /// </summary>
    public bool IsServiceRunning
    {
        get
        {
            var service = SubServiceStatuses.Values.FirstOrDefault(o => o.ServiceType == MELDADEXFlashServiceType.Hub);
            if (service == null)
            {
                return false;
            }

            switch (service.HostingStatus)
            {
                case ServiceControllerStatus.Running:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Both job counts are always null in this context, so callers must check for null before
    /// reading them.
    /// </summary>
    public override Dictionary<MELDADEX.Communication.Core.Models.Destination, int> PendingJobsCount => null;

    public override Dictionary<MELDADEX.Communication.Core.Models.Destination, int> FailedJobsCount => null;

    /// <summary>
    /// These are virtual defaults that a derived context can override.
    /// </summary>
    public virtual int HostingStatusRefreshInterval { get; } = 3000;

    public virtual int DashboardRefreshInterval { get; } = 10000;

    public virtual int EventViewerRefreshInterval { get; } = 3000;
}
