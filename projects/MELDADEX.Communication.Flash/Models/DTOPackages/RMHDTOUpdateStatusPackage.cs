namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Services.Configurations;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Enums;

    /// <summary>
    /// Represents a package to update status of service
    /// </summary>
    public class RMHDTOUpdateStatusPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.UpdateStatus;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOUpdateStatusPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOUpdateStatusPackage(IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from Config
        /// </summary>
        /// <param name="serviceConfig"></param>
        public RMHDTOUpdateStatusPackage(MELDADEXFlashServiceConfig serviceConfig) : base(serviceConfig)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from Proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTOUpdateStatusPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
        {

        }


        /// <summary>
        /// State of service
        /// </summary>
        public MELDADEXFlashServiceState State { get; set; }

        /// <summary>
        /// Current state description.
        /// </summary>
        public string Description { get; set; }

    }
}
