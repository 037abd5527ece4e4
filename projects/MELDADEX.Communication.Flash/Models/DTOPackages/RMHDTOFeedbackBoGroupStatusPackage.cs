namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Commands;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Communication.Flash.Models.VaultEntries;
    using MELDADEX.Framework.Enums;
    using System;

    /// <summary>
    /// Represents a result of BO Group after sync result.
    /// </summary>
    public class RMHDTOFeedbackBoGroupStatusPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.FeedbackBoGroupStatus;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOFeedbackBoGroupStatusPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTOFeedbackBoGroupStatusPackage(Components.IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTOFeedbackBoGroupStatusPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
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
        /// Name of group.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Has failed indicator
        /// </summary>
        public bool HasFailed { get; set; }

        /// <summary>
        /// Total error exception has happened in group.
        /// </summary>
        public int TotalFailed { get; set; }

        /// <summary>
        /// Total group has received.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// Total group has processed.
        /// </summary>
        public int TotalProcessed { get; set; }

        /// <summary>
        /// Exception on string.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Data of group.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Assign data from group holder
        /// </summary>
        /// <param name="boHolder"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoGroupStatusPackage Assign(BusinessObjectHolder boHolder)
        {

            // Check Feed Path has been set.
            if (boHolder.HasGroup())
            {

                // Extract destination path.
                var _result = BusinessObjectGroup.ParseFeedbackPath(boHolder.GroupFeedbackPath);

                // Update informtion
                this.ToDestination = _result.Item1;
                this.ToService = _result.Item2;
                this.ModuleName = _result.Item3;
                this.PackageName = boHolder.PackageName;
                this.GroupName = boHolder.GroupName;
                this.HasFailed = false;
                this.PackageId = boHolder.GroupId;
                this.Total = boHolder.TotalGroupPackage;

            }

            // Return out
            return this;

        }

        /// <summary>
        /// Assign data from group holder
        /// </summary>
        /// <param name="groupHolder"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoGroupStatusPackage Assign(BusinessObjectGroupHolder groupHolder)
        {

            // Update data
            this.HasFailed = groupHolder.HasFailed;
            this.TotalFailed = groupHolder.TotalFailedPackages;
            this.PackageId = groupHolder.Id;
            this.GroupName = groupHolder.GroupName;
            this.Total = groupHolder.TotalGroupPackages;
            this.TotalProcessed = groupHolder.TotalProcessedPackages;
            this.Data = groupHolder.Data;

            // Extract destination path.
            var _result = BusinessObjectGroup.ParseFeedbackPath(groupHolder.FeedbackPath);

            // Update informtion
            this.ToDestination = _result.Item1;
            this.ToService = _result.Item2;
            this.ModuleName = _result.Item3;

            // Return out
            return this;


        }

        /// <summary>
        /// Assign data from exception
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoGroupStatusPackage Assign(Exception ex)
        {

            // Update data by exceptio
            this.HasFailed = true;
            this.Exception = ex.ToString();

            // Return out
            return this;

        }

        /// <summary>
        /// Assign data from feeback parameter
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public RMHDTOFeedbackBoGroupStatusPackage Assign(MELDADEXFeedbackBOGroupParameter parameter)
        {

            // Assign property from parameter
            this.PackageId = parameter.PackageId;
            this.ToDestination = parameter.ToDestination;
            this.ToService = parameter.ToService;
            this.ModuleName = parameter.ModuleName;
            this.PackageName = parameter.PackageName;
            this.GroupName = parameter.GroupName;
            this.HasFailed = parameter.HasFailed;
            this.Exception = parameter.Exception;
            this.TotalFailed = parameter.TotalFailed;
            this.Total = parameter.Total;
            this.TotalProcessed = parameter.TotalProcessed;
            this.Data = parameter.Data;

            // Return out
            return this;

        }


    }
}
