/*
 * Runs the "UpdateTransferOrder" command. It reads the JSON parameter, keeps the order number and
 * PO type, and builds a query job for one matching purchase-order row from the rule file next to
 * the assembly. The job goes into a one-package group whose feedback returns to Central, and is
 * sent through the hub proxy. Any exception while connecting, generating or sending is logged, and
 * the command reports false. After a successful send it logs an upload event and reports true.
 */
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Arguments;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.SyncClientHelper.Models.Parameters;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Models;
using Newtonsoft.Json;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper
{
    public class UpdateTransferOrderCommand : MELDADEXFlashCommandProcessor<UpdateTransferOrderCommandInitArgument>
    {
        private string OrderNumber { get; set; }
        private int POType { get; set; }
        public override string CommandName => "UpdateTransferOrder";

        /// <summary>
        /// Appended to the assembly folder, which GetDirectoryName returns without a trailing
        /// separator. That is why the path starts with a backslash, for example "C:\App" becomes
        /// "C:\App\RuleFiles\UpdateTransferOrder.xml".
        /// </summary>
        const string RuleFile = "\\RuleFiles\\UpdateTransferOrder.xml";

        protected override async Task<bool> OnProcess(string parameter)
        {
            // A JSON null literal deserializes to null. The properties then stay as they were, and
            // BuildJobs receives null; its read of CentralServiceID inside the try is caught,
            // logged and turns into false.
            var parameters = JsonConvert.DeserializeObject<UpdateTransferOrderParameter>(parameter);
            if (parameters != null)
            {
                OrderNumber = parameters.OrderNumber;
                POType = parameters.POType;
            }                
            return await this.BuildJobs(parameters);
        }

        private async Task<bool> BuildJobs(UpdateTransferOrderParameter parameter)
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + RuleFile;

            using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(this.ConnectionString))
            {
                try
                {
                    await connection.OpenAsync();

                    Guid packageId = SyncGuidHelpers.GenerateSyncGuidFromCurrentSettings();
                    // Single quotes in the order number are doubled so the value stays inside the
                    // literal, for example A'1 becomes 'A''1'. POType is also written as a quoted
                    // literal, and TOP(1) limits the result to one row.
                    string sqlScriptCommand = string.Format("SELECT TOP(1) * FROM [PurchaseOrder] WHERE [PONumber] = '{0}' AND POType = '{1}'", this.OrderNumber?.Replace("'", "''"), this.POType);
                    using (SqlBOGenerator generator = new SqlBOGenerator(connection))
                    {
                        BusinessObject feedbackJob = generator.GenerateJob(path, JobOperation.QueryTblData, Destination.Central, sqlScriptCommand);
                        feedbackJob.ModuleName = MELDEZOStoreSyncHelperExtension.ModuleName;
                        // The group declares a single package, and its feedback path combines
                        // Central, the caller's central service ID and this module's name.
                        feedbackJob.Group = new BusinessObjectGroup()
                        {
                            Id = Guid.NewGuid(),
                            Name = "UpdateTransferOrder",
                            TotalGroupPackages = 1,
                            FeedbackPath = BusinessObjectGroup.BuildFeedbackPath(Destination.Central, parameter.CentralServiceID, MELDEZOStoreSyncHelperExtension.ModuleName)
                        };
                        feedbackJob.Destination = Destination.Central.ToString();

                        RMHDTOReceiveNewBOPackage backPackage = new RMHDTOReceiveNewBOPackage()
                        {
                            FromDestination = InitArgument.FlashContext.CurrentDestination,
                            FromService = InitArgument.Config.ComponentID,
                            FromModule = MELDEZOStoreSyncHelperExtension.ModuleName,
                            ToDestination = Destination.Central,
                            PackageId = packageId
                        }.Assign(feedbackJob);

                        // The connection is still open here and is disposed when the using block
                        // ends.
                        await this.HubProxy.Send(backPackage);
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Error(ex);
                    return false;
                }
            }

            // Reached only when the send finished without an exception.
            this.Logger.Event(this.InitArgument.FlashContext.CurrentDestination, Destination.Central, "Uploaded UpdateTransferOrder to Central.");
            return true;
        }
    }
}
