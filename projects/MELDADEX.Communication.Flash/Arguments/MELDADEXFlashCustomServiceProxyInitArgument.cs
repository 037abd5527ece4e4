namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashCustomService"/>'s proxy.
/// </summary>
public class MELDADEXFlashCustomServiceProxyInitArgument : MELDADEXFlashServiceProxyInitArgument
{
}
