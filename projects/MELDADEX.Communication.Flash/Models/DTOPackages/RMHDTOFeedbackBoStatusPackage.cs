namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Communication.Flash.Models.VaultEntries;
    using MELDADEX.Framework.Enums;
    using System;
    using System.Linq;

    /// <summary>
    /// Represents a feedback package of BO status
    /// </summary>
    public class RMHDTOFeedbackBoStatusPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.FeedbackBoStatus;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOFeedbackBoStatusPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTOFeedbackBoStatusPackage(IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTOFeedbackBoStatusPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
        {

        }

        /// <summary>
        /// Service which receives the feedback
        /// </summary>
        public Guid ToService { get; set; }

        /// <summary>
        /// Name of module which sends failed result
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// BO Is failed ?
        /// </summary>
        public bool IsFailed { get; set; }

        /// <summary>
        /// Exception on string.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Assign data from BO holder
        /// </summary>
        /// <param name="boHolder"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoStatusPackage Assign(BusinessObjectHolder boHolder)
        {

            // Update informtion
            this.ToDestination = new Destination(boHolder.Source);
            this.ToService = boHolder.SourceService;
            this.ModuleName = boHolder.SourceModuleName;
            this.IsFailed = false;
            this.PackageId = boHolder.SyncGuid;

            // Return out
            return this;

        }

        /// <summary>
        /// Assign data from exception
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoStatusPackage Assign(Exception ex)
        {

            // Update data by exceptio
            this.IsFailed = true;
            this.Exception = ex.ToString();

            // Return out
            return this;

        }

    }
}
