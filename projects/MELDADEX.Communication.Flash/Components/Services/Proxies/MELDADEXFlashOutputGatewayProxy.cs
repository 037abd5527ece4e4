/*
 * Binds the gateway proxy base to the output gateway configuration and output proxy interface,
 * adding no members.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components.Services.Proxies;

public class MELDADEXFlashOutputGatewayProxy : MELDADEXFlashGatewayProxy<MELDADEXFlashOutputGatewayConfig>, IRMHFlashOutputGatewayProxy
{
}
