/*
 * Binds the generic Flash service init argument to the input gateway configuration and adds
 * nothing else.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashInputGatewayInitArgument : MELDADEXFlashServiceInitArgument<MELDADEXFlashInputGatewayConfig>
{
}
