namespace MELDADEX.Communication.Flash.Models.VaultEntries
{
    using MELDADEX.Communication.Core.Helpers;
    using MELDADEX.Communication.Core.Models;
    using System;
    using System.Linq;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents BO which is stored in Vault
    /// </summary>
    public class BusinessObjectHolder : MELDADEXFlashVaultEntry
    {
        /// <summary>
        /// Creates new holder
        /// </summary>
        public BusinessObjectHolder()
        {
            // Assign 
            this.Date = DateTime.Now;
        }

        /// <summary>
        /// Source 
        /// </summary>
        public int Source { get; set; }

        /// <summary>
        /// Source service
        /// </summary>
        public Guid SourceService { get; set; }

        /// <summary>
        /// Source FullName
        /// </summary>
        public string SourceModuleName { get; set; }


        /// <summary>
        /// Package Name
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Destination
        /// </summary>
        public Destination Destination { get; set; }


        /// <summary>
        /// Datetime
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Group id
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Wait for Group is enabled
        /// </summary>
        public bool WaitForGroup { get; set; }

        /// <summary>
        /// Total Groups
        /// </summary>
        public int TotalGroupPackage { get; set; }

        /// <summary>
        /// Name of group
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Group feedback path
        /// </summary>
        public string GroupFeedbackPath { get; set; }

        /// <summary>
        /// Location of why data was stored.
        /// </summary>
        public DataRootType DataRootType { get; set; }

        /// <summary>
        /// Get hint FW BO job
        /// </summary>
        public bool IsFowardedJob { get; set; }

        #region Internal Fields
        /// <summary>
        /// Temporary variable for holding data
        /// </summary>
        [JsonIgnore]
        public string GroupData { get; set; }
        #endregion internal fields

        /// <summary>
        /// Check for has Group
        /// </summary>
        /// <returns></returns>
        public bool HasGroup()
        {

            // Verify the group
            return this.GroupId != Guid.Empty;

        }

        /// <summary>
        /// Assign data from businessObject
        /// </summary>
        /// <param name="businessObject"></param>
        /// <returns></returns>
        public BusinessObjectHolder Assign(BusinessObject businessObject)
        {

            // Update the information
            this.DataRootType = DataRootType.BusinessObject;
            this.Source = businessObject.OriginalSource;
            this.SourceModuleName = businessObject.ModuleName;
            this.PackageName = businessObject.Name;
            this.Data = DataStringHelper.Compress(businessObject);

            // Get FW bo job hint
            this.IsFowardedJob = businessObject.IsForwardedJob;

            // Update group data
            return this.Assign(businessObject.Group);
        }

        /// <summary>
        /// Assign from package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public BusinessObjectHolder Assign(Models.DTOPackages.RMHDTOReceiveNewBOPackage package)
        {

            // Update BO data
            this.Data = package.BusinessObjectData;

            // Update source
            this.Source = (int)package.FromDestination;
            this.SourceService = package.FromService;
            this.SourceModuleName = package.FromModule;

            // Update package name
            this.PackageName = package.PackageName;

            //Update syncGuid from transfer job
            this.SyncGuid = package.PackageId;

            // Update actual datat root
            this.DataRootType = package.DataRootType;

            // Update group
            return this.Assign(package.Group);


        }

        /// <summary>
        /// Assign data from group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public BusinessObjectHolder Assign(BusinessObjectGroup group)
        {

            // Verify the group
            if (group != null && group.Id != Guid.Empty)
            {
                // Update information
                this.GroupId = group.Id;
                this.WaitForGroup = group.WaitForAllPackages;
                this.GroupName = group.Name;
                this.TotalGroupPackage = group.TotalGroupPackages;
                this.GroupFeedbackPath = group.FeedbackPath;

            }

            // Return out
            return this;

        }

        /// <summary>
        /// Assign data from failed Holder
        /// </summary>
        /// <returns></returns>
        public BusinessObjectHolder Assign(BusinessObjectFailedHolder failedHolder)
        {

            // Check for data.
            this.Data = failedHolder.Package;
            this.PackageName = failedHolder.PackageName;
            this.Source = failedHolder.FromDestination;
            this.SourceModuleName = failedHolder.FromModuleName;
            this.Destination = new Destination(failedHolder.ToDestination);

            // Assign group data
            this.GroupId = failedHolder.GroupId;
            this.GroupName = failedHolder.GroupName;

            // Update group 
            this.SyncGuid = failedHolder.SyncGuid;

            // Parse data
            var _businesObject = BusinessObject.ParseDataString(this.Data);

            // Parsed in
            this.Assign(_businesObject);

            // Update group id to avoid having the duplicate check.
            this.GroupId = Guid.Empty;

            // Return out
            return this;


        }


    }

}
