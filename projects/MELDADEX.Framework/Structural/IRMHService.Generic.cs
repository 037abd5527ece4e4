/*
 * Service contract that is configured and initialized with its own argument.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;
using System;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHService<TConfig, TArg> : IRMHService
        where TConfig : MELDADEXServiceConfig
        where TArg : MELDADEXServiceInitArgument<TConfig>
    {
        TConfig Configuration { get; set; }
        string ServiceName { get; }
        Guid ServiceId { get; }
        bool IsInitialized { get; }
        void Initialize(TArg argument);
    }
}
