namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Services.Configurations;
    using MELDADEX.Framework.Enums;
    using MELDADEX.Framework.Structural;
    using MELDADEX.Framework.Structural.BaseClasses;
    using System;
    using System.Linq;

    /// <summary>
    /// Represents the base data transfering object 
    /// </summary>
    public abstract class MELDADEXFlashDTOPackageBase : MELDADEXPocoComponent
    {

        /// <summary>
        /// Creates new abstract MELDADEX Flash DTO Package
        /// </summary>
        public MELDADEXFlashDTOPackageBase()
        {

        }

        /// <summary>
        /// Creates new abstract MELDADEX Flash DTO Package
        /// </summary>
        public MELDADEXFlashDTOPackageBase(IRMHFlashService fromService)
        {
            // Assign data from service
            this.FromService = fromService.ServiceID;
            this.FromDestination = fromService.CurrentDestination;
        }

        /// <summary>
        /// Creates new abstract MELDADEX Flash DTO Package from Config
        /// </summary>
        public MELDADEXFlashDTOPackageBase(MELDADEXFlashServiceConfig serviceConfig)
        {
            
            // Update source from service
            this.FromService = serviceConfig.ComponentID;
            this.FromDestination = serviceConfig.CurrentDestination;
        }

        /// <summary>
        /// Creares new RFH Flash DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public MELDADEXFlashDTOPackageBase(IRMHFlashServiceProxy destProxy)
        {
            // Update source
            this.FromService = destProxy.FromServiceID;
            this.FromDestination = destProxy.FromDestination;

            // Update destination
            this.ToDestination = destProxy.ToDestination;

        }

        /// <summary>
        /// Type of package.
        /// </summary>
        public virtual MELDADEXDataTransferObjectPackageType PackageType { get; set; }

        /// <summary>
        /// Unique reference id at from destination .
        /// </summary>
        public Guid PackageId { get; set; }
        /// <summary>
        /// From service id.
        /// </summary>
        public Guid FromService { get; set; }

        /// <summary>
        /// From Destination number
        /// </summary>
        public Destination FromDestination { get; set; }

        /// <summary>
        /// From module path.
        /// </summary>
        public string FromModule { get; set; }

        /// <summary>
        /// Name of module.
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Destination to send 
        /// </summary>
        public Destination ToDestination { get; set; }

    }
}
