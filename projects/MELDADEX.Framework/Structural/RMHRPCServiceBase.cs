/*
 * Server side of the handshake: the gRPC operation deserializes the incoming package, runs the
 * service's OnHandshake, and returns the result serialized as a string, with the caller's
 * FromServiceUrl in StatusMessage on success.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using ProtoBuf.Grpc;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Service;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    [ServiceContract]
    public abstract class RMHRPCServiceBase<TConfig, TArg> : MELDADEXServiceBase<TConfig, TArg>, IRMHRPCService<TConfig, TArg>
        where TConfig : MELDADEXServiceConfig
        where TArg : MELDADEXServiceInitArgument<TConfig>
    {
        #region Methods

        [OperationContract]
        public async Task<string> RPCHandshake(string package,CallContext context=default)
        {
            var dto = OnDeserializeHandshakeDTO(package);
            var result = await OnHandshake(dto);
            // On success the caller's own URL replaces whatever StatusMessage OnHandshake set, so
            // the proxy receives it back in the reply.
            if (result.IsOk()) result.StatusMessage = dto.FromServiceUrl;

            return result.SerializeDTOParam();
        }

        /// <summary>
        /// Override this to accept a handshake DTO type other than
        /// MELDADEXHandshakeDataTransferObject; the rest of RPCHandshake uses only the interface.
        /// </summary>
        protected virtual IRMHHandshakeDataTransferObject OnDeserializeHandshakeDTO(string content) => content.DeserializeDTOParam<MELDADEXHandshakeDataTransferObject>();

        #endregion Methods
    }

    public abstract class RMHRPCServiceBase<TConfig> : RMHRPCServiceBase<TConfig, MELDADEXServiceInitArgument<TConfig>>
        where TConfig : MELDADEXServiceConfig
    {

    }
}
