/*
 * Describes a hub service by the proxies it holds: input gateways, output gateways and BO
 * processors, each in a dictionary keyed by Guid, plus a single custom service proxy.
 */
using System;
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashHub : IRMHFlashService<MELDADEXFlashHubConfig, MELDADEXFlashHubInitArgument>
{
    Dictionary<Guid, IRMHFlashInputGatewayProxy> InputGateways { get; }
    Dictionary<Guid, IRMHFlashOutputGatewayProxy> OutputGateways { get; }
    Dictionary<Guid, IRMHFlashBOProcessorProxy> BOProcessors { get; }
    IRMHFlashCustomServiceProxy CustomService { get; }
}
