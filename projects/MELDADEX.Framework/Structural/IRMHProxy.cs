/*
 * Client contract for talking to another service. It holds the caller's and the target's identity
 * and address, performs a handshake and keeps its package, and sends packages singly, in batches
 * or as feedback, each returning awaitable results.
 */
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHProxy : IRMHComponent, IDisposable
    {
        IRMHHandshakeDataTransferObject HandshakeDTO { get; set; }
        bool IsHandshaked { get; }
        string ToServiceName { get; }
        Guid ToServiceID { get; }
        string ToFullUrl { get; }
        string FromServiceName { get; }
        Guid FromServiceID { get; }
        Task<IRMHServiceResult> Send(IRMHDataTransferObject package);
        /// <summary>
        /// The overloads with a callback pass the sent package or packages to it together with the
        /// results.
        /// </summary>
        Task<IRMHServiceResult> Send(IRMHDataTransferObject package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted);
        Task<List<IRMHServiceResult>> SendMultiple(List<IRMHDataTransferObject> packages);
        Task<List<IRMHServiceResult>> SendMultiple(List<IRMHDataTransferObject> packages, Action<List<IRMHDataTransferObject>,List< IRMHServiceResult>> onCompleted);
        Task<IRMHServiceResult> Feedback(IRMHDataTransferObject package);
        Task<IRMHServiceResult> Feedback(IRMHDataTransferObject package, Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted);
        /// <summary>
        /// Handshake is synchronous, unlike the sending methods.
        /// </summary>
        IRMHServiceResult Handshake();
        IRMHServiceResult Handshake(IRMHHandshakeDataTransferObject package);
    }
}
