namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Core.Helpers;
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Commands;
    using MELDADEX.Communication.Flash.Components.Services.Configurations;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Communication.Flash.Models.VaultEntries;
    using MELDADEX.Framework.Enums;
    using System;

    /// <summary>
    /// Represents a package to tranfer a receive BO 
    /// </summary>
    public class RMHDTOReceiveNewBOPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.ReceiveNewBO;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOReceiveNewBOPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTOReceiveNewBOPackage(IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from proxy
        /// </summary>
        /// <param name="toProxy"></param>
        public RMHDTOReceiveNewBOPackage(IRMHFlashServiceProxy toProxy) : base(toProxy)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from config qeueus
        /// </summary>
        /// <param name="serviceConfig"></param>
        public RMHDTOReceiveNewBOPackage(MELDADEXFlashServiceConfig serviceConfig) : base(serviceConfig)
        {

        }

        /// <summary>
        /// BO data to be transfered.
        /// </summary>
        public string BusinessObjectData { get; set; }


        /// <summary>
        /// Package data root type.
        /// </summary>
        public DataRootType DataRootType { get; set; }

        /// <summary>
        /// Total remaining package that is in queue.
        /// </summary>
        public int RemainingPackage { get; set; }


        /// <summary>
        /// Gets or sets the indicator FW BO job.
        /// </summary>
        public bool IsForwardedJob { get; set; }

        /// <summary>
        /// Group that package in.
        /// </summary>
        public BusinessObjectGroup Group { get; set; }

        /// <summary>
        /// Assign data from business object.
        /// </summary>
        /// <param name="businessObject"></param>
        /// <returns></returns>
        public RMHDTOReceiveNewBOPackage Assign(BusinessObject businessObject)
        {

            // Apply BO
            this.DataRootType = DataRootType.BusinessObject;
            this.Group = businessObject.Group;
            this.FromModule = businessObject.ModuleName;
            this.PackageName = businessObject.Name;
            this.BusinessObjectData = DataStringHelper.Compress(businessObject);

            this.IsForwardedJob = businessObject.IsForwardedJob;

            // Return in
            return this;

        }


        /// <summary>
        /// Assign data from business object holder
        /// </summary>
        /// <param name="businessObjectHolder"></param>
        /// <returns></returns>
        public RMHDTOReceiveNewBOPackage Assign(BusinessObjectHolder businessObjectHolder)
        {

            // Update datas.
            this.PackageId = businessObjectHolder.SyncGuid;
            this.BusinessObjectData = businessObjectHolder.Data;
            this.ToDestination = businessObjectHolder.Destination;
            this.DataRootType = businessObjectHolder.DataRootType;

            // Check for group
            if (businessObjectHolder.GroupId != Guid.Empty)
            {

                // Apply group
                this.Group = new BusinessObjectGroup()
                {

                    Id = businessObjectHolder.GroupId,
                    Name = businessObjectHolder.GroupName,
                    TotalGroupPackages = businessObjectHolder.TotalGroupPackage,
                    WaitForAllPackages = businessObjectHolder.WaitForGroup,
                    FeedbackPath = businessObjectHolder.GroupFeedbackPath,
                };

            }

            // Assign other
            this.PackageName = businessObjectHolder.PackageName;
            this.FromModule = businessObjectHolder.SourceModuleName;
            this.FromService = businessObjectHolder.SourceService;
            this.FromDestination = new Destination(businessObjectHolder.Source);

            // Get FW bo job hint
            this.IsForwardedJob = businessObjectHolder.IsFowardedJob;
               
            // Return out
            return this;

        }



    }
}
