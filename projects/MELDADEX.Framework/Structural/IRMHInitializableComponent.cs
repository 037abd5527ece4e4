/*
 * Initialization contract in two layers: an untyped entry point for callers that hold only a base
 * argument, and a typed overload. Both layers are disposable.
 */
using MELDADEX.Framework.Arguments;
using System;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHInitializableComponent : IRMHComponent, IDisposable
    {
        void Initialize(MELDADEXArgument argument);
        bool IsInitialized { get; }
    }

    public interface IRMHInitializableComponent<T> : IRMHInitializableComponent
        where T : MELDADEXArgument
    {
        void Initialize(T argument);
    }
}
