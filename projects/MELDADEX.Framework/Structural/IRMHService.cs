/*
 * Service contract exposed through System.ServiceModel. Every operation takes and returns packages
 * as strings: one at a time, in batches, as feedback, or for the handshake.
 */
using MELDADEX.Framework.Structural.Models;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Structural
{
    [ServiceContract]
    public interface IRMHService : IRMHComponent
    {
        [OperationContract]
        Task<string> Received(string package);

        [OperationContract]
        Task<List<string>> ReceivedMultiple(List<string> packages);

        [OperationContract]
        Task<string> ReceivedFeedback(string package);

        [OperationContract]
        Task<string> Handshake(string package);
    }
}
