/*
 * Extends the flash output gateway so that handshakes carry the store's license status, connection
 * changes to central are logged, and licensing is set up once the service is ready.
 * OnWireHandshake snapshots each wire's handshake flag by destination, refreshes IsStoreActive on
 * central-bound DTOs, runs the base handshake, then acts only on wires whose flag changed.
 * BuildHandshakeDTO and OnDeserializeHandshakeDTO swap the base handshake object for the store
 * subtype. License state is shared through the MELDEZOStoreLicense.Instance singleton.
 */
using System.Collections.Generic;
using System.Net;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreOutputGateway : MELDADEXFlashOutputGateway
    {
        /// <summary>
        /// Passed as the mutex name in the license init argument built by HandleLicenseSpring.
        /// </summary>
        private const string GlobalMutexName = "Global\\MELDEZOStoreOutputGateway";

        protected override void OnWireHandshake()
        {
            // Keyed by destination, so two wires with equal destinations would make Add throw.
            Dictionary<Destination, bool> beforeHandshake = new Dictionary<Destination, bool>();
            foreach (MELDADEXFlashOutputWire wire in OutputWires)
            {
                beforeHandshake.Add(wire.ToService.ToDestination, wire.IsHandshake);
                if (wire.ToServiceConfig.Destination.IsToCentral)
                {
                    // Only DTOs already of the store subtype are refreshed, so IsStoreActive
                    // reflects the license now rather than when the DTO was built.
                    if (wire.OverseaHandshakeDTO is MELDEZOHandshakeDataTransferObject)
                    {
                        (wire.OverseaHandshakeDTO as MELDEZOHandshakeDataTransferObject).IsStoreActive = MELDEZOStoreLicense.Instance.GetLicense() != null;
                    }
                }
            }

            base.OnWireHandshake();
            foreach (MELDADEXFlashOutputWire wire in OutputWires)
            {
                // Reads back with the same key added above, so only wires whose handshake flag
                // flipped during the base call are handled.
                if (wire.IsHandshake != beforeHandshake[wire.ToService.ToDestination])
                {
                    if (wire.ToService.ToDestination.IsToCentral)
                    {
                        Logger.Event(wire.ToService.ToDestination, CurrentDestination, wire.IsHandshake ? "Connected to Server successfully" : "Disconnected from Server");

                        // A null HandshakeResult makes this comparison false, so only an explicit
                        // Forbidden status stops every service.
                        if (wire.HandshakeResult?.StatusResult == HttpStatusCode.Forbidden)
                        {
                            //error message was already sent to log tab
                            MELDEZOStoreFlashContext.Instance.StopAllServices();
                        }
                    }
                }
            }
        }

        protected override void OnUpdateState(MELDADEXFlashServiceState newState, string description)
        {
            base.OnUpdateState(newState, description);
            // License setup runs only after the base has applied the new state, and only when that
            // state is Ready.
            if (newState == MELDADEXFlashServiceState.Ready)
            {
                HandleLicenseSpring();
            }
        }

        #region Implement Override Metthod

        protected override IRMHHandshakeDataTransferObject BuildHandshakeDTO()
        {
            var result = base.BuildHandshakeDTO();

            // Copies each base field into the store subtype; IsStoreActive is true whenever
            // GetLicense returns a license.
            var dto = new MELDEZOHandshakeDataTransferObject
            {
                FromServiceUrl = result.FromServiceUrl,
                FromServiceID = result.FromServiceID,
                FromServiceName = result.FromServiceName,
                FromDestination = result.FromDestination,
                Destination = result.Destination,
                PackageId = result.PackageId,
                IsStoreActive = MELDEZOStoreLicense.Instance.GetLicense() != null
            };

            return dto;
        }

        protected override IRMHHandshakeDataTransferObject OnDeserializeHandshakeDTO(string content)
        {
            // A plain substring test on the property name: any content containing "IsStoreActive"
            // is read as the store type, while empty or whitespace content goes to the base.
            if (!string.IsNullOrWhiteSpace(content) && content.Contains(nameof(MELDEZOHandshakeDataTransferObject.IsStoreActive)))
            {
                //check if content contains store information => this is from other store
                return content.DeserializeDTOParam<MELDEZOHandshakeDataTransferObject>();
            }

            //else content is from Central
            return base.OnDeserializeHandshakeDTO(content);
        }

        private void HandleLicenseSpring()
        {
            MELDADEXLicenseSpringInitArgument initArgument = new MELDADEXLicenseSpringInitArgument
            {
                ApiKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.ApiKey,
                SharedKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.SharedKey,
                ProductCode = Constants.ProductCode,
                LicenseFilePath = Constants.LicensingAppFolder,
                Logger = MELDEZOLogger.Instance,
                MutexName = GlobalMutexName
            };

            // Initialize must precede GetConfiguration so the configuration exists before its
            // hardware ID is changed.
            MELDEZOStoreLicense.Instance.Initialize(initArgument);
            var config = MELDEZOStoreLicense.Instance.GetConfiguration();
            if (!string.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
            {
                // With HardwareID "H1" and InstanceName "B", the extended hardware ID becomes
                // "H1_B".
                config.ExtendedOptions.HardwareID = config.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
            }
        }
        #endregion Implement Override Metthod
    }
}
