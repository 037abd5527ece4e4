using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashBOProcessor"/> instance.
/// </summary>
public class MELDADEXFlashBOProcessorInitArgument : MELDADEXFlashServiceInitArgument<MELDADEXFlashBOProcessorConfig>
{
}
