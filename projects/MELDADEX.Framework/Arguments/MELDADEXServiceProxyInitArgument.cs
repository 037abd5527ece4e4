/*
 * Everything a proxy needs to reach another service: the target's name and address settings, a
 * handshake package, and the calling service's own name and ID.
 */
using MELDADEX.Framework.Structural.Models;
using System;

namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXServiceProxyInitArgument : MELDADEXInitArgument
    {
        public string ToServiceName { get; set; }
        public MELDADEXServiceConfig ToServiceConfig { get; set; }
        public IRMHHandshakeDataTransferObject HandshakeDTO { get; set; }
        public Guid FromServiceID { get; set; }
        public string FromServiceName { get; set; }
    }
}
