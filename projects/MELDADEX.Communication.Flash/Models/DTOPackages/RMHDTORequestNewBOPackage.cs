namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Services.Configurations;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Enums;

    /// <summary>
    /// Represents a request packages to request for new BO
    /// </summary>
    public class RMHDTORequestNewBOPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.RequestNewBO;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTORequestNewBOPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTORequestNewBOPackage(IRMHFlashService sourceService) : base(sourceService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTORequestNewBOPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from config qeueus
        /// </summary>
        /// <param name="serviceConfig"></param>
        public RMHDTORequestNewBOPackage(MELDADEXFlashServiceConfig serviceConfig) : base(serviceConfig)
        {

        }

    }

}
