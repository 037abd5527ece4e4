/*
 * Init argument that carries a typed configuration object alongside the logger.
 */
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXConfigurableComponentInitArgument<TConfig> : MELDADEXInitArgument where TConfig : MELDADEXComponentConfig
    {
        public TConfig Config { get; set; }
    }
}
