/*
 * gRPC contract shared by client and server, where the handshake package and its reply travel as
 * serialized strings.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Service;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    [ServiceContract]
    public interface IRMHRPCService: IRMHService
    {
        /// <summary>
        /// The default CallContext lets proxies call this with the package alone.
        /// </summary>
        [OperationContract]
        Task<string> RPCHandshake(string package, ProtoBuf.Grpc.CallContext context= default(ProtoBuf.Grpc.CallContext));
    }
}
