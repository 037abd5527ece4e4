/*
 * Proxy init argument for the hub that adds nothing to the shared Flash proxy argument.
 */
namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashHubProxyInitArgument : MELDADEXFlashServiceProxyInitArgument
{
}
