namespace MELDADEX.Communication.Flash.Models
{
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Structural.BaseClasses;
    using System;
    using System.Linq;

    /// <summary>
    /// Describes the status of Oversea Hub Service
    /// </summary>
    public class MELDADEXFlashOverseaHubStatus : MELDADEXPocoComponent
    {
        public MELDADEXFlashOverseaHubStatus()
        {
            // Initlize data
            this.CurrentState = MELDADEXFlashNodeStatusEnum.Unknown;
               
        }

        /// <summary>
        /// Destination of this oversea node.
        /// </summary>
        public int Destination { get; set; }
        /// <summary>
        /// Last time node has sync.
        /// </summary>
        public DateTime? LastSync { get; set; }

        /// <summary>
        /// Last time node has handshake.
        /// </summary>
        public DateTime? LastHandshake { get; set; }

        /// <summary>
        /// Total of pending package need to sync from oversea.
        /// </summary>
        public int IncomingPendingJobs { get; set; }

        /// <summary>
        /// Total of pending package need to sync to oversea.
        /// </summary>
        public int OutgoingPendingJobs { get; set; }

        /// <summary>
        /// Total of failed package need to process by manual über transport administrator.
        /// </summary>
        public int FailedJobs { get; set; }

        /// <summary>
        /// Current state of oversea node.
        /// </summary>
        public MELDADEXFlashNodeStatusEnum CurrentState { get; set; }

        /// <summary>
        /// Version of over node since last sync.
        /// </summary>
        public string Version { get; set; }

    }
}
