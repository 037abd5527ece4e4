using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash service with its config and init argument. The controller initializes a
/// service through <see cref="IRMHInitializableComponent{T}"/>; the untyped call passes the
/// argument on to the typed one.
/// </summary>
public interface IRMHFlashService<TConfig, TArg> : IRMHFlashService, IRMHRPCService<TConfig, TArg>, IRMHInitializableComponent<TArg>
    where TConfig : MELDADEXFlashServiceConfig
    where TArg : MELDADEXFlashServiceInitArgument<TConfig>
{
    void IRMHInitializableComponent.Initialize(MELDADEXArgument argument) => ((IRMHInitializableComponent<TArg>)this).Initialize((TArg)argument);
}
