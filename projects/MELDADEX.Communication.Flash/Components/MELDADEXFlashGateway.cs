/*
 * Declares the abstract gateway base on top of the Flash service, with the service context fixed
 * to the plain Flash service context. The aliases above only shorten the config and context type
 * names used in the declaration.
 */
using _Config = MELDADEX.Communication.Flash.Components.Services.Configurations.MELDADEXFlashGatewayConfig;
using _AbstractDestination = MELDADEX.Communication.Abstraction.Models.MELDADEXAbstractDestination;
using _ServiceContext = MELDADEX.Communication.Flash.Components.BaseClasses.MELDADEXFlashServiceContext;

using System.Composition;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Interface.EventArgument;
using MELDADEX.Framework.Structural.Models.Server;

using MELDADEX.Communication.Abstraction.Helpers;
using MELDADEX.Communication.Abstraction;
using MELDADEX.Communication.Flash.Helpers;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Adds no members; concrete gateways such as the input gateway override the inherited endpoint,
/// handshake, receive and monitor hooks.
/// </summary>
public abstract class MELDADEXFlashGateway<TConfig, TArgs> : MELDADEXFlashService<TConfig, _ServiceContext, TArgs>, IRMHFlashGateway<TConfig, TArgs>
    where TConfig : _Config
    where TArgs : MELDADEX.Communication.Flash.Arguments.MELDADEXFlashServiceInitArgument<TConfig>
{
}
