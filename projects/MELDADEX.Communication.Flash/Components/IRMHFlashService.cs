/*
 * Extends the RPC service with the hub proxy, the service Guid and destination, and a hook that
 * maps the service's endpoints on ASP.NET Core routing.
 */
using System;
using Microsoft.AspNetCore.Routing;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashService : IRMHRPCService
{
    IRMHFlashHubProxy HubProxy { get; }
    Guid ServiceID { get; }
    Destination CurrentDestination { get; }
    void ConfigEndpoints(IEndpointRouteBuilder endpoints);
}
