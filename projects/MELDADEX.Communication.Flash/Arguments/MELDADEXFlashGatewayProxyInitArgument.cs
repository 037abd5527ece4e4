namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashGateway"/>'s proxy.
/// </summary>
public class MELDADEXFlashGatewayProxyInitArgument : MELDADEXFlashServiceProxyInitArgument
{
}
