/*
 * Makes a gateway a Flash service that always runs on the plain service context, with its config
 * limited to gateway configs and its argument tied to that config.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components;

public abstract class MELDADEXFlashGateway<TConfig, TArgs> :
    MELDADEXFlashService<TConfig, MELDADEXFlashServiceContext, TArgs>,
    IRMHFlashGateway<TConfig, TArgs>
    where TConfig : MELDADEXFlashGatewayConfig
    where TArgs : MELDADEXFlashServiceInitArgument<TConfig>
{
}
