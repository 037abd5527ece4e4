namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a service context.
/// </summary>
public class MELDADEXFlashServiceContextInitArgument : MELDADEXFlashComponentInitArgument
{
}
