using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing all Flash components.
/// </summary>
public class MELDADEXFlashComponentInitArgument : MELDADEXInitArgument
{
}
