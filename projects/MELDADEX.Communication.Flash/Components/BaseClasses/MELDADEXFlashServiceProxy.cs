/*
 * Wraps the RPC proxy base so that Flash DTO packages can be sent to a target service: each send
 * serializes the package with SerializePackage and passes the result to base.Send. Status and
 * config updates build a package bound to this proxy, fill in the state or config, and send it the
 * same way. A raw state goes through the public package overload of SendServiceStatus, so
 * overriding OnSendServiceStatus(package) covers both status paths. ToDestination comes from the
 * target's config and FromDestination from the init argument, so both depend on those being set.
 */
using System;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.BaseClasses;

public class MELDADEXFlashServiceProxy<T, TArgument> : RMHRPCProxyBase<T, TArgument>, IRMHFlashServiceProxy<T, TArgument> where T : MELDADEXFlashServiceConfig where TArgument : MELDADEXFlashServiceProxyInitArgument
{
    public Destination ToDestination => ToServiceConfig.CurrentDestination;
    public Destination FromDestination => InitArgument.FromDestination;

    /// <summary>
    /// Settable by callers; nothing in this class writes it.
    /// </summary>
    public MELDADEXFlashServiceState ToServiceStatus { get; set; }

    public Task<IRMHServiceResult> Send(MELDADEXFlashDTOPackageBase package) => base.Send(package.SerializePackage());
    public Task<IRMHServiceResult> Send(MELDADEXFlashDTOPackageBase package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted) => base.Send(package.SerializePackage(), onCompleted);

    public Task SendServiceStatus(MELDADEXFlashServiceState status) => OnSendServiceStatus(status);

    public Task SendServiceStatus(RMHDTOUpdateStatusPackage package) => OnSendServiceStatus(package);

    public Task UpdateServiceConfig(T config) => OnUpdateServiceConfig(config);

    protected virtual async Task OnUpdateServiceConfig(T config)
    {
        RMHDTOUpdateConfigPackage package = new RMHDTOUpdateConfigPackage(this);
        package.SetConfig(config);
        // The service result is awaited but not returned, so callers see only completion or an
        // exception.
        await base.Send(package.SerializePackage());
    }

    protected virtual async Task OnSendServiceStatus(MELDADEXFlashServiceState status)
    {
        RMHDTOUpdateStatusPackage package = new RMHDTOUpdateStatusPackage(this);
        package.State = status;
        await SendServiceStatus(package);
    }

    protected virtual async Task OnSendServiceStatus(RMHDTOUpdateStatusPackage package)
    {
        await base.Send(package.SerializePackage());
    }
}
