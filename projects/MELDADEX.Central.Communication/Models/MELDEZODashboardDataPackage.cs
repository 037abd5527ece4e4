/*
 * Carries dashboard status: lists of hub and sub-service statuses, plus pending and failed job
 * counts keyed by destination. Every list is null until it is assigned.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.Structural.BaseClasses;
using System.Collections.Generic;

namespace MELDADEX.Central.Communication.Models
{
    public class MELDEZODashboardDataPackage : MELDADEXPocoComponent
    {
        public List<MELDADEXFlashOverseaHubStatus> OverseaHubStatuses { get; set; }

        public List<MELDADEXFlashSubServiceStatus> SubServiceStatuses { get; set; }

        public List<KeyValuePair<Destination, int>> PendingJobsCount { get; set; }

        public List<KeyValuePair<Destination, int>> FailedJobsCount { get; set; }
    }
}
