/*
 * Splits the Flash proxy contract in two. The non-generic part has the destinations, target status
 * and send methods, so it can be used for proxies of any config type. The generic part adds a
 * config update typed to the service's config. MELDADEXFlashServiceProxy implements both.
 */
using System;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashServiceProxy: IRMHProxy
{
    Destination ToDestination { get; }
    Destination FromDestination { get; }
    /// <summary>
    /// Settable through the interface, so code holding any proxy can change the recorded target
    /// state.
    /// </summary>
    MELDADEXFlashServiceState ToServiceStatus { get; set; }
    Task SendServiceStatus(MELDADEXFlashServiceState status);
    Task SendServiceStatus(RMHDTOUpdateStatusPackage status);
    Task<IRMHServiceResult> Send(MELDADEXFlashDTOPackageBase package);
    Task<IRMHServiceResult> Send(MELDADEXFlashDTOPackageBase package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted);
}

/// <summary>
/// Interface for a Flash service proxy with custom config and arguments.
/// </summary>
/// <typeparam name="T"><see cref="MELDADEXFlashServiceConfig"/>.</typeparam>
/// <typeparam name="TArgument"><see cref="MELDADEXFlashServiceProxyInitArgument"/>.</typeparam>
public interface IRMHFlashServiceProxy<T, TArgument>: IRMHFlashServiceProxy, IRMHRPCProxy<T, TArgument> 
    where T : MELDADEXFlashServiceConfig 
    where TArgument : MELDADEXFlashServiceProxyInitArgument
{
    /// <summary>
    /// Typed to T, which is why it appears only on the generic interface.
    /// </summary>
    Task UpdateServiceConfig(T config);
}
