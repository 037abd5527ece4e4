/*
 * Contract for components whose init argument type is tied to their config type, so the argument's
 * Config and the component's Configuration share one type.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHConfigurableComponent<TConfig,TArg> : IRMHInitializableComponent<TArg>
        where TConfig : MELDADEXComponentConfig
        where TArg : MELDADEXConfigurableComponentInitArgument<TConfig>
    {
        TConfig Configuration { get; set; }
    }
}
