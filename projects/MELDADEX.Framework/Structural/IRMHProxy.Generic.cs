/*
 * Proxy contract that can also be initialized with a proxy init argument and exposes the target's
 * config as its concrete type.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHProxy<T, TArgument> : IRMHProxy,
         IRMHInitializableComponent<TArgument>
        where T : MELDADEXServiceConfig
        where TArgument : MELDADEXServiceProxyInitArgument
    {
        T ToServiceConfig { get; }
    }
}
