/*
 * Handles group-status feedback: packages for another destination are forwarded by the hub, and
 * local ones are decoded and routed by their target service. An empty target goes to the first
 * custom-service proxy found, another service's ID goes to that service's proxy, and the hub's own
 * ID is handled here.
 */
using System.Linq;
using System;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubFeedbackBoGroupStatusProcessor : MELDADEXFlashPackageFeedbackBoGroupStatusProcessor
{
    public MELDADEXFlashHub Hub => (MELDADEXFlashHub)InitArgument.Service;

    protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
    {
        if (package.Destination != (int)Hub.CurrentDestination)
        {
            return Hub.ForwardDto(package);
        }
        else
        {
            return base.OnReceived(package);
        }
    }

    protected override void OnProcessFeedbackBoGroupStatus(IRMHDataTransferObject dto)
    {
        var package = dto.DeserializePackage<RMHDTOFeedbackBoGroupStatusPackage>();
        if (package is null)
        {
            return;
        }

        // The empty target is filled with the chosen proxy's service ID before sending, so the
        // receiver gets a concrete address; with no custom-service proxy the feedback is dropped.
        if (package.ToService == Guid.Empty)
        {
            var proxy = ServiceContext.Proxies.Values.FirstOrDefault
            (v =>
            {
                return v is IRMHFlashCustomServiceProxy;
            });
            if (proxy is not null)
            {
                package.ToService = proxy.ToServiceID;
                proxy.Send(package);
            }
        }
        else if (package.ToService != Service.ServiceID)
        {
            // A target ID with no registered proxy is dropped without error.
            if (ServiceContext.Proxies.ContainsKey(package.ToService))
            {
                ServiceContext.Proxies[package.ToService].Send(package);
            }
        }
        else
        {
            OnProcessFeedbackBoGroupStatus(package);
        }
    }
}
