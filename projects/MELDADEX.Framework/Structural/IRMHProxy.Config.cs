/*
 * Proxy contract initialized with the default proxy init argument.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHProxy<T> : IRMHProxy<T, MELDADEXServiceProxyInitArgument> where T : MELDADEXServiceConfig
    {
    }
}
