namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Enums;

    /// <summary>
    /// Represents a package to notify a new BO
    /// </summary>
    public class RMHDTONotifyBOPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.NotifyNewBO;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTONotifyBOPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTONotifyBOPackage(Components.IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTONotifyBOPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
        {

        }


        /// <summary>
        /// Total notification
        /// </summary>
        public int TotalNotifications { get; set; }

    }
}
