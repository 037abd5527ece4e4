using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash gateway.
/// </summary>
public interface IRMHFlashGateway<TConfig, TArgs> : IRMHFlashService<TConfig, TArgs>
    where TConfig : MELDADEXFlashGatewayConfig
    where TArgs : MELDADEXFlashServiceInitArgument<TConfig>
{
}

/// <summary>
/// Interface for a Flash input gateway.
/// </summary>
public interface IRMHFlashInputGateway : IRMHFlashGateway<MELDADEXFlashInputGatewayConfig, MELDADEXFlashInputGatewayInitArgument>
{
}
