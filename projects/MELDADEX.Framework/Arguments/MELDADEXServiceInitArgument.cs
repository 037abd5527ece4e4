/*
 * Init argument for services; Config must be a service config, so it carries Url, Port and
 * ServiceName.
 */
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXServiceInitArgument<TConfig> : MELDADEXConfigurableComponentInitArgument<TConfig>
        where TConfig : MELDADEXServiceConfig
    {
    }
}
