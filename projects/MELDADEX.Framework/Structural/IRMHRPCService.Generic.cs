/*
 * RPC service contract that is configured and initialized with its own argument.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHRPCService<TConfig, TArg> : IRMHRPCService, IRMHService<TConfig, TArg>
        where TConfig : MELDADEXServiceConfig
        where TArg : MELDADEXServiceInitArgument<TConfig>
    {
    }
}
