/*
 * Client side of a gRPC service link. Every call first gets a client through Client, which reruns
 * the handshake when there is no client, the last attempt failed or its lifetime is over. A
 * handshake opens a channel to ToFullUrl and keeps the client only on an OK reply. Calls serialize
 * packages to strings, deserialize replies as MELDADEXServiceResult, and turn a missing client or
 * any exception into a ServiceUnavailable result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public class RMHRPCProxyBase<T> : RMHRPCProxyBase<T, MELDADEXServiceProxyInitArgument>
        where T : RMHRPCServiceConfig
    {

    }

    public class RMHRPCProxyBase<T, TArgument> : MELDADEXProxy<T, TArgument>, IRMHRPCProxy<T, TArgument>
        where T : RMHRPCServiceConfig
        where TArgument : MELDADEXServiceProxyInitArgument
    {
        #region Fields

        /// <summary>
        /// Client from the last successful handshake, set to null after a failed one.
        /// </summary>
        private IRMHRPCService client;
        /// <summary>
        /// Reply of the last handshake, which OnHandshake uses to tell a Forbidden refusal from
        /// other failures; it is cleared on exceptions and left as is when a handshake returns
        /// early.
        /// </summary>
        private IRMHServiceResult handshakeResult= null;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Each read goes through OnGetClient, so it may rerun the handshake and block on the
        /// remote call.
        /// </summary>
        protected virtual IRMHService Client => OnGetClient();

        #endregion Properties

        #region Methods
        public Task<IRMHServiceResult> PureHandshake(IRMHHandshakeDataTransferObject package) => OnPureHandshake(package);

        protected virtual async Task<IRMHServiceResult> OnPureHandshake(IRMHHandshakeDataTransferObject package)
        {
            if (Client == null) return ServiceResults.ServiceUnavailable(package, "Wait for handshake!");

            IRMHServiceResult result = null;

            try
            {
                // Client is typed as IRMHService, so the cast is needed to reach the handshake
                // operation.
                result = (await ((IRMHRPCService)Client).RPCHandshake(package.SerializeDTOParam())).DeserializeDTOParam<MELDADEXServiceResult>();
            }
            catch (Exception e)
            {
                // Errors come back as a ServiceUnavailable result carrying the exception text
                // instead of being thrown.
                result = ServiceResults.ServiceUnavailable(package, e.ToString());
            }

            return result;
        }

        protected override async Task<IRMHServiceResult> OnSend(IRMHDataTransferObject package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted = null)
        {
            if (Client == null) return ServiceResults.ServiceUnavailable(package, "Wait for handshake!");

            IRMHServiceResult result = null;

            try
            {
                result = (await Client.Received(package.SerializeDTOParam())).DeserializeDTOParam<MELDADEXServiceResult>();
            }
            catch (Exception e)
            {
                result = ServiceResults.ServiceUnavailable(package, e.ToString());
            }

            // The callback runs on success and after a caught exception, but not on the early
            // no-client return.
            onCompleted?.Invoke(package, result);

            return result;
        }

        protected override async Task<List<IRMHServiceResult>> OnSend(List<IRMHDataTransferObject> packages, Action<List<IRMHDataTransferObject>, List<IRMHServiceResult>> onCompleted = null)
        {
            if (Client == null) return ServiceResults.ServiceUnavailable(packages, "Wait for handshake!");

            List<IRMHServiceResult> results = null;

            try
            {
                // All packages go in one call, with replies deserialized in returned order; any
                // failure marks the whole batch ServiceUnavailable.
                results = (await Client.ReceivedMultiple(
                    packages.Select(o => o.SerializeDTOParam()).ToList()))
                    .Select(o => o.DeserializeDTOParam<MELDADEXServiceResult>())
                    .ToList<IRMHServiceResult>();
            }
            catch (Exception e)
            {
                results = ServiceResults.ServiceUnavailable(packages, e.ToString());
            }

            onCompleted?.Invoke(packages, results);

            return results;
        }

        protected override async Task<IRMHServiceResult> OnFeedback(IRMHDataTransferObject package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted = null)
        {
            if (Client == null) return ServiceResults.ServiceUnavailable(package, "Wait for handshake!");

            IRMHServiceResult result = null;

            try
            {
                result = (await Client.ReceivedFeedback(package.SerializeDTOParam())).DeserializeDTOParam<MELDADEXServiceResult>();
            }
            catch (Exception e)
            {
                result = ServiceResults.ServiceUnavailable(package, e.ToString());
            }

            onCompleted?.Invoke(package, result);

            return result;
        }

        /// <summary>
        /// Rehandshakes with the given package, replacing the stored client. A Forbidden reply is
        /// passed on as a server error with the remote message and status, and any other failure
        /// becomes ServiceUnavailable.
        /// </summary>
        protected override IRMHServiceResult OnHandshake(IRMHHandshakeDataTransferObject package)
        {
            client = OnGetServiceHandshake(package);

            return client != null ?
                ServiceResults.Ok(package) :
                (
                    handshakeResult?.StatusResult == System.Net.HttpStatusCode.Forbidden ?
                        ServiceResults.ServerError(handshakeResult.StatusMessage, handshakeResult.StatusResult) :
                        ServiceResults.ServiceUnavailable(package, "Handshake fail.")
                );
        }

        protected GrpcChannel CreateGprcChannel()
        {
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
            HttpClientHandler httpHandler = new HttpClientHandler();
            return GrpcChannel.ForAddress(HttpContextHelper.QualifyUri(ToFullUrl), new GrpcChannelOptions { HttpHandler = httpHandler });
        }

        protected virtual IRMHRPCService OnGetClient()
        {
            // With NextHandshakeTime set to Now + LifeTime, a LifeTime of ten minutes means a
            // client is reused for ten minutes before the next read rehandshakes.
            if (client == null || !IsHandshaked || NextHandshakeTime <= DateTime.Now) client = OnGetServiceHandshake();

            return client;
        }

        protected virtual IRMHRPCService OnGetServiceHandshake()
        {
            // The parameterless handshake replays HandshakeDTO, which a handshake with a package
            // stores.
            if (HandshakeDTO == null) throw new Exception("Must assign Handshke DTO before call Handshake.");

            return OnGetServiceHandshake(HandshakeDTO);
        }

        protected virtual IRMHRPCService OnGetServiceHandshake(IRMHHandshakeDataTransferObject handshakeDto)
        {
            // Cleared first so any early return or failure leaves the proxy marked not handshaked.
            IsHandshaked = false;

            if (string.IsNullOrWhiteSpace(ToFullUrl)) return null;

            // While a handshake is in progress, a second caller gets null instead of waiting.
            if (IsShaking) return null;
            IsShaking = true;

            IRMHRPCService client = null;
            try
            {
                var channel = this.CreateGprcChannel();
                client = channel.CreateGrpcService<IRMHRPCService>();
                // This is stored before the call, so later rehandshakes reuse this package even if
                // this attempt fails.
                HandshakeDTO = handshakeDto;
                // The async call runs on the thread pool and is waited on, so this synchronous
                // method can return the client.
                handshakeResult=Task.Run(async () => ( await client.RPCHandshake(handshakeDto.SerializeDTOParam()))
                    .DeserializeDTOParam<MELDADEXServiceResult>()).GetAwaiter().GetResult();
                // Only OK keeps the client and starts the lifetime window, while other statuses
                // drop the client but keep handshakeResult for OnHandshake.
                if (handshakeResult.StatusResult == System.Net.HttpStatusCode.OK)
                {
                    IsHandshaked = true;
                    NextHandshakeTime = DateTime.Now + LifeTime;
                }
                else client = null;
            }
            catch (Exception e) { client = null; handshakeResult = null; Logger.Warn($"Handshake with {ToFullUrl} failed!\r\n   - {e.GetType().Name}"); }
            finally { IsShaking = false; }

            return client;
        }
        #endregion Methods
    }
}
