namespace MELDADEX.Communication.Flash.Models.VaultEntries
{
    using MELDADEX.Communication.Core.Models;
    using System;
    using System.Data.SqlClient;
    using System.Linq;

    /// <summary>
    /// Represents BO which is stored in failed Vault
    /// </summary>
    public class BusinessObjectFailedHolder : MELDADEXFlashVaultEntry
    {
        /// <summary>
        /// Creates new holder
        /// </summary>
        public BusinessObjectFailedHolder()
        {

        }

        /// <summary>
        /// Time the Bo fails
        /// </summary>
        public DateTime? FailedDate { get; set; }

        /// <summary>
        /// Failed job type.
        /// </summary>
        public JobFailedTypeEnum JobFailedType { get; set; }

        /// <summary>
        /// Package Name
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Bo Serialize Data String
        /// </summary>
        public string Package { get; set; }

        /// <summary>
        /// Handler Exception Message
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Handler Exception Type
        /// </summary>
        public string ExceptionType { get; set; }

        /// <summary>
        /// Handler Inner Exception Message
        /// </summary>
        public string InnerException { get; set; }

        /// <summary>
        /// Handler Inner Exception Type
        /// </summary>
        public string InnerExceptionType { get; set; }


        /// <summary>
        /// Retry counter.
        /// </summary>
        public int Retry { get; set; }

        /// <summary>
        /// Last retry processed time.
        /// </summary>
        public DateTime? LastRetryTime { get; set; }

        /// <summary>
        /// From desstination
        /// </summary>
        public int FromDestination { get; set; }


        /// <summary>
        /// To destination
        /// </summary>
        public int ToDestination { get; set; }

        /// <summary>
        /// Name of module which triggers Bo created.
        /// </summary>
        public string FromModuleName { get; set; }

        /// <summary>
        /// Group Id
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Group name
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Sql exception number
        /// </summary>
        public int SqlExceptionNumber { get; set; }

        /// <summary>
        /// Assign data from Bo Holder
        /// </summary>
        /// <param name="businessObjectHolder"></param>
        /// <returns></returns>
        public BusinessObjectFailedHolder Assign(BusinessObjectHolder businessObjectHolder)
        {
            // Apply data from Bo holder
            this.FailedDate = DateTime.Now;
            this.Package = businessObjectHolder.Data;
            this.PackageName = businessObjectHolder.PackageName;
            this.FromDestination = (int)new Destination(businessObjectHolder.Source);
            this.FromModuleName = businessObjectHolder.SourceModuleName;
            this.ToDestination = (int)businessObjectHolder.Destination;
            this.GroupId = businessObjectHolder.GroupId;
            this.GroupName = businessObjectHolder.GroupName;
            this.SyncGuid = businessObjectHolder.SyncGuid;

            // Return outn
            return this;

        }

        /// <summary>
        /// Assign exception
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public BusinessObjectFailedHolder Assign(Exception exception)
        {

            // Update exception handler
            this.Exception = exception.Message;
            this.ExceptionType = exception.GetType().ToString();

            // Check for Inner exception
            if (exception.InnerException != null)
            {

                // Update inner exception
                this.InnerException = exception.InnerException.Message;
                this.InnerExceptionType = exception.InnerException.GetType().ToString();

                // If so, update exception number
                if (exception.InnerException is SqlException _sqlInnerException)
                {

                    // Update
                    this.SqlExceptionNumber = _sqlInnerException.Number;

                }

            }


            // Check for bottom out exception
            if (exception is SqlException _sqlException)
            {

                // Update sql exception
                this.SqlExceptionNumber = _sqlException.Number;

            }


            // Return out
            return this;

        }

    }
}
