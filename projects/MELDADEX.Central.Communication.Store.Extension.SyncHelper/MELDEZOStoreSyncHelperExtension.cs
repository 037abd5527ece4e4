/*
 * Background extension exported through MEF that reacts to feedback about a business-object group.
 * It parses the package name into an order number and PO type, rebuilds that purchase order from
 * the local database with BusinessObjectHelper, and sends it to Central through the hub proxy. A
 * failure while building or sending is logged and ends the handler before the success event. The
 * periodic execute step does nothing.
 */
using System;
using System.Composition;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Store.Extension.SyncHelper.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.SyncClientHelper.Models.Parameters;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper
{
    [Export(typeof(IRMHFlashBackgroundExtension))]
    public class MELDEZOStoreSyncHelperExtension : MELDADEXFlashBackgroundExtensionBase
    {
        public const string ModuleName = "MELDADEX SyncHelper Extension - Store Side";

        public override string Name => ModuleName;
        public override Guid ExtensionGuid => new Guid("{d0417c90-9d6c-469e-a376-e6cb5d9584db}");

        protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
        {
            base.OnInitialize(argument);
        }

        protected override void OnFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
        {
            // The package name is read as "order/type", e.g. "PO17/2" gives OrderNumber "PO17" and
            // POType 2. A name without '/' or with a non-numeric type throws here, outside the
            // try.
            string[] splitted = package.PackageName.Split('/');
            var parameter = new UpdateTransferOrderParameter
            {
                OrderNumber = splitted[0],
                POType = int.Parse(splitted[1]),
                StoreID = (int)package.ToDestination,
            };
            try
            {
                // Each upload gets a freshly generated sync GUID as its package id.
                Guid packageId = SyncGuidHelpers.GenerateSyncGuidFromCurrentSettings();
                var businessObject = BusinessObjectHelper.BuildJobs(parameter, ConnectionString, Destination.Central);
                var dataPackage = new RMHDTOReceiveNewBOPackage
                {
                    FromDestination = FlashContext.CurrentDestination,
                    FromService = package.FromService,
                    FromModule = ModuleName,
                    ToDestination = Destination.Central,
                    PackageId = packageId
                }
                .Assign(businessObject);
                HubProxy.Send(dataPackage);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                // Returning here skips the success event, so it is logged only after Send
                // completes without an exception.
                return;
            }

            Logger.Event(InitArgument.FlashContext.CurrentDestination, Destination.Central,
                $"Uploaded UpdateTransferOrder {parameter.OrderNumber} to Central.");
        }

        /// <summary>
        /// No periodic work; this extension only acts on feedback packages.
        /// </summary>
        protected override Task OnExecuteAsync()
        {
            return Task.CompletedTask;
        }
    }
}
