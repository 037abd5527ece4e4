/*
 * Acts as the store's output gateway. Before each wire handshake it refreshes the IsStoreActive
 * flag on Central-bound DTOs. After the base handshake it compares each wire's result with its
 * earlier state, logs connects and disconnects from the server, and stops all services on a
 * Forbidden result. Entering the Ready state initializes the shared store license with this
 * gateway's own mutex name. Handshake DTOs are built and parsed as
 * MELDEZOHandshakeDataTransferObject, as in the input gateway.
 */
using LicenseSpring;
using LicenseSpring.NetworkCredentials;
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.License;
using MELDADEX.Framework.License.LicenseSpring;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace MELDADEX.Central.Communication.Store.Components;

public class MELDEZOStoreOutputGateway : MELDADEXFlashOutputGateway
{
    private const string GlobalMutexName = "Global\\MELDEZOStoreOutputGateway";

    /// <summary>
    /// Snapshots each wire's IsHandshake, keyed by destination, so that only changes are reported;
    /// two wires with the same destination would make Add throw.
    /// </summary>
    protected override void OnWireHandshake()
    {
        Dictionary<Destination, bool> oldHandshakeResults = new Dictionary<Destination, bool>();
        foreach (var wire in OutputWires)
        {
            oldHandshakeResults.Add(wire.ToService.ToDestination, wire.IsHandshake);

            // Recomputed every round so that Central receives the current presence of a local
            // license.
            if (wire.ToServiceConfig.Destination.IsToCentral && wire.OverseaHandshakeDTO is MELDEZOHandshakeDataTransferObject)
            {
                (wire.OverseaHandshakeDTO as MELDEZOHandshakeDataTransferObject).IsStoreActive = MELDEZOStoreLicense.Instance.GetLocalLicense() != null;
            }
        }
        base.OnWireHandshake();

        foreach (var wire in OutputWires)
        {
            // Example: a Central wire that was false before and is true after logs Connected, true
            // then false logs Disconnected, and unchanged wires log nothing.
            if (wire.IsHandshake != oldHandshakeResults[wire.ToService.ToDestination])
            {
                if (wire.IsHandshake)
                {
                    if (wire.ToService.ToDestination.IsToCentral)
                    {
                        Logger.Event(wire.ToService.ToDestination, CurrentDestination, "Connected to Server successfully");
                        // A Forbidden result stops all services on either transition.
                        if (wire.HandshakeResult != null && wire.HandshakeResult.StatusResult == HttpStatusCode.Forbidden)
                        {
                            MELDEZOStoreFlashContext.Instance.StopAllServices();
                        }
                    }
                }
                else
                {
                    if (wire.ToService.ToDestination.IsToCentral)
                    {
                        Logger.Event(wire.ToService.ToDestination, CurrentDestination, "Disconnected from Server");
                        if (wire.HandshakeResult != null && wire.HandshakeResult.StatusResult == HttpStatusCode.Forbidden)
                        {
                            MELDEZOStoreFlashContext.Instance.StopAllServices();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the base update first, then re-initializes the license on every transition to Ready.
    /// </summary>
    protected override void OnUpdateState(MELDADEXFlashServiceState newState, string description)
    {
        base.OnUpdateState(newState, description);
        if (newState == MELDADEXFlashServiceState.Ready)
        {
            HandleLicenseSpring();
        }
    }

    /// <summary>
    /// Same shape as the input gateway's DTO: the base fields plus IsStoreActive, taken from
    /// whether a local license is present.
    /// </summary>
    protected override IRMHHandshakeDataTransferObject BuildHandshakeDTO()
    {
        var dto = base.BuildHandshakeDTO();
        var rs = new MELDEZOHandshakeDataTransferObject
        {
            FromServiceUrl = dto.FromServiceUrl,
            FromServiceID = dto.FromServiceID,
            FromServiceName = dto.FromServiceName,
            FromDestination = dto.FromDestination,
            Destination = dto.Destination,
            PackageId = dto.PackageId,
            IsStoreActive = MELDEZOStoreLicense.Instance.GetLocalLicense() != null,
        };

        return rs;
    }

    /// <summary>
    /// A substring match on IsStoreActive selects the derived DTO type; anything else goes to the
    /// base parser.
    /// </summary>
    protected override IRMHHandshakeDataTransferObject OnDeserializeHandshakeDTO(string content)
    {
        if (!string.IsNullOrWhiteSpace(content) && content.Contains("IsStoreActive"))
        {
            return content.DeserializeDTOParam<MELDEZOHandshakeDataTransferObject>();
        }
        else
            return base.OnDeserializeHandshakeDTO(content);
    }

   #region License
    /// <summary>
    /// Same initialization as the input gateway's but with this gateway's mutex name; the
    /// instance-name suffix keeps hardware IDs apart per instance.
    /// </summary>
    private void HandleLicenseSpring()
    {
        var argument = new MELDADEXLicenseSpringInitArgument()
        {
            ApiKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.ApiKey,
            SharedKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.SharedKey,
            ProductCode = Constants.ProductCode,
            LicenseFilePath = Constants.LicensingAppFolder,
            MutexName = GlobalMutexName,
            Logger = MELDEZOLogger.Instance,
        };
        MELDEZOStoreLicense.Instance.Initialize(argument);

        var configuration = MELDEZOStoreLicense.Instance.GetConfiguration();

        if (!string.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
        {
            configuration.ExtendedOptions.HardwareID = configuration.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
        }
    }

    #endregion
}
