namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashBOProcessor"/>'s proxy.
/// </summary>
public class MELDADEXFlashBOProcessorProxyInitArgument : MELDADEXFlashServiceProxyInitArgument
{
}
