using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash custom service.
/// </summary>
public interface IRMHFlashCustomService : IRMHFlashService<MELDADEXFlashCustomServiceConfig, MELDADEXFlashCustomServiceInitArgument>
{
}
