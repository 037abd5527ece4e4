using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashCustomService"/> instance.
/// </summary>
public class MELDADEXFlashCustomServiceInitArgument : MELDADEXFlashServiceInitArgument<MELDADEXFlashCustomServiceConfig>
{
}
