using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash output gateway.
/// </summary>
public interface IRMHFlashOutputGateway : IRMHFlashGateway<MELDADEXFlashOutputGatewayConfig, MELDADEXFlashOutputGatewayInitArgument>
{
    string InputGatewayUrl { get; }
}
