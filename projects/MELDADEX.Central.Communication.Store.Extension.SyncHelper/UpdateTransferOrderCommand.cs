/*
 * Runs the "UpdateTransferOrder" command. The JSON parameter is deserialized, and
 * BusinessObjectHelper builds the business object from it and the connection string for Central.
 * The object gets a one-package group whose feedback path returns to this module, and is sent to
 * Central inside a receive package with a fresh sync package ID. Exceptions thrown while building
 * or sending are logged and turn into false; otherwise an event naming the order number is logged
 * and the command returns true.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Arguments;
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.SyncClientHelper.Models.Parameters;
using System;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper
{
    public class UpdateTransferOrderCommand : MELDADEXFlashCommandProcessor<UpdateTransferOrderCommandInitArgument>
    {
        public override string CommandName => "UpdateTransferOrder";

        private string OrderNumber { get; set; }
        private int POType { get; set; }

        protected override async Task<bool> OnProcess(string parameter)
        {
            // A JSON null literal yields null. The properties are then left unchanged, and null is
            // passed on to BuildJobs.
            var deserialized = JsonConvert.DeserializeObject<UpdateTransferOrderParameter>(parameter);
            if (deserialized != null)
            {
                OrderNumber = deserialized.OrderNumber;
                POType = deserialized.POType;
            }

            return await BuildJobs(deserialized);
        }

        private async Task<bool> BuildJobs(UpdateTransferOrderParameter parameter)
        {
            try
            {
                Guid packageId = SyncGuidHelpers.GenerateSyncGuidFromCurrentSettings();
                // The query content comes from the parameter itself through the helper, not from
                // the properties set in OnProcess.
                var businessObject = BusinessObjectHelper.BuildJobs(parameter, ConnectionString, Destination.Central);
                businessObject.Group = new BusinessObjectGroup
                {
                    Id = Guid.NewGuid(),
                    Name = "UpdateTransferOrder",
                    TotalGroupPackages = 1,
                    FeedbackPath = BusinessObjectGroup.BuildFeedbackPath(Destination.Central, parameter.CentralServiceID, MELDEZOStoreSyncHelperExtension.ModuleName)
                };
                var dataPackage = new RMHDTOReceiveNewBOPackage
                {
                    FromDestination = FlashContext.CurrentDestination,
                    FromService = Config.ComponentID,
                    FromModule = MELDEZOStoreSyncHelperExtension.ModuleName,
                    ToDestination = Destination.Central,
                    PackageId = packageId
                }
                .Assign(businessObject);
                // Any failure in the helper, the group setup or this send is caught below, so no
                // event is logged for it.
                await HubProxy.Send(dataPackage);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return false;
            }

            // The event text includes the order number, for example "Uploaded UpdateTransferOrder
            // PO123 to Central."
            Logger.Event(InitArgument.FlashContext.CurrentDestination, Destination.Central,
                $"Uploaded UpdateTransferOrder {parameter.OrderNumber} to Central.");
            return true;
        }
    }
}
