using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash business object processor.
/// </summary>
public interface IRMHFlashBOProcessor : IRMHFlashService<MELDADEXFlashBOProcessorConfig, MELDADEXFlashBOProcessorInitArgument>
{
}
