namespace MELDADEX.Communication.Flash.Models.VaultEntries
{
    using MELDADEX.Communication.Core.Models;
    using System;
    using System.Linq;

    /// <summary>
    /// Represents Holder for tripple flash group status.
    /// </summary>
    public class BusinessObjectGroupHolder : MELDADEXFlashVaultEntry
    {

        /// <summary>
        /// Creates new Holder
        /// </summary>
        public BusinessObjectGroupHolder()
        {

            this.StartReceiveTime = DateTime.Now;

        }


        /// <summary>
        /// Group Id
        /// </summary>
        public Guid Id { get; set; }


        /// <summary>
        /// name of group.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// From Destination
        /// </summary>
        public Destination FromDestination { get; set; }


        /// <summary>
        /// Total pacakges in group.
        /// </summary>
        public int TotalGroupPackages { get; set; }


        /// <summary>
        /// Total package has received in group.
        /// </summary>
        public int TotalReceivedPackages { get; set; }


        /// <summary>
        /// Total package has process in group.
        /// </summary>
        public int TotalProcessedPackages { get; set; }

        /// <summary>
        /// Total package has failed in group.
        /// </summary>
        public int TotalFailedPackages { get; set; }


        /// <summary>
        /// Indicator wants to wait for all packages group to be process before process.
        /// </summary>
        public bool WaitForAllPackages { get; set; }

        /// <summary>
        /// Time start receive.
        /// </summary>
        public DateTime StartReceiveTime { get; set; }


        /// <summary>
        /// Time Start Processed.
        /// </summary>
        public DateTime StartProcessTime { get; set; }

        /// <summary>
        /// Time process finished.
        /// </summary>
        public DateTime FinishTime { get; set; }

        /// <summary>
        /// Indiacte if this process has been finish.
        /// </summary>
        public bool IsFinish => this.TotalProcessedPackages >= this.TotalGroupPackages;


        /// <summary>
        /// Indicate if all pacakges has been received
        /// </summary>
        public bool IsReceivedAll => this.TotalReceivedPackages == this.TotalGroupPackages;


        /// <summary>
        /// Indicate this group processed in Failed.
        /// </summary>
        public bool HasFailed => this.TotalFailedPackages > 0;

        /// <summary>
        /// Feedback destination service path connect to sender.
        /// </summary>
        public string FeedbackPath { get; set; }

        /// <summary>
        /// Data send to feedback data
        /// </summary>
        public string Data { get; set; }


        /// <summary>
        /// Assign data from group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public BusinessObjectGroupHolder Assign(BusinessObjectGroup group)
        {

            // Update informtion
            this.GroupName = group.Name;
            this.Id = group.Id;
            this.SyncGuid = group.Id;
            this.WaitForAllPackages = group.WaitForAllPackages;
            this.TotalGroupPackages = group.TotalGroupPackages;
            this.FeedbackPath = group.FeedbackPath;
            this.Data = group.Data;

            // Return out
            return this;

        }

    }
}
