using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashOutputGateway"/> instance.
/// </summary>
public class MELDADEXFlashOutputGatewayInitArgument : MELDADEXFlashServiceInitArgument<MELDADEXFlashOutputGatewayConfig>
{
    public string InputGatewayUrl { get; set; }
}
