using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Central.FlashBridge.Application.Arguments
{
    public class BOForwardWorkerInitAgurment : MELDADEXInitArgument
    {
        public string      VaultConnectionString { get; set; }
        public string      VaultFolder           { get; set; }
        public Destination CurrentDestination    { get; set; }
        public string      HubInputUrl           { get; set; }
    }
}
