/*
 * Carries what the forward worker needs to start: the vault's connection string and folder, the
 * current destination sent in handshakes and packages, and the hub input URL.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Central.FlashBridge.Application.Arguments
{
    public class BOForwardWorkerInitArgument : MELDADEXInitArgument
    {
        public string      VaultConnectionString { get; set; }
        public string      VaultFolder           { get; set; }
        public Destination CurrentDestination    { get; set; }
        public string      HubInputUrl           { get; set; }
    }
}
