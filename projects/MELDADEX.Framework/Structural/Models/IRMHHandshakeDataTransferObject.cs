/*
 * Extends the package contract with the sending service's URL, name and version for handshakes.
 */
using System;

namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHHandshakeDataTransferObject : IRMHDataTransferObject
    {
        string FromServiceUrl { get; set; }
        string FromServiceName { get; set; }
        string Version { get; set; }
    }
}
