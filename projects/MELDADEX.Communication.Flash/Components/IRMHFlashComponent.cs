using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash component.
/// </summary>
public interface IRMHFlashComponent : IRMHInitializableComponent
{
}

/// <summary>
/// Interface for a Flash component initialized with its own argument.
/// </summary>
public interface IRMHFlashComponent<T> : IRMHFlashComponent, IRMHInitializableComponent<T>
    where T : MELDADEXFlashComponentInitArgument
{
}
