/*
 * Proxy contract for a gRPC-backed service, adding PureHandshake, which sends a handshake package
 * and returns the remote result.
 */
using System.Threading.Tasks;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHRPCProxy<T, TArgument> : IRMHProxy<T, TArgument>
        where T : RMHRPCServiceConfig
        where TArgument : MELDADEXServiceProxyInitArgument
    {
        Task<IRMHServiceResult> PureHandshake(IRMHHandshakeDataTransferObject package);
    }
}
