/*
 * Extends the package contract with an HTTP status code and a status message.
 */
using System.Net;

namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHServiceResult : IRMHDataTransferObject
    {
        HttpStatusCode StatusResult { get; set; }

        string StatusMessage { get; set; }
    }
}
