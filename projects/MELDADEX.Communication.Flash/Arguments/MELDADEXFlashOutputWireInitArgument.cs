/*
 * Carries what an output wire needs when it starts: the input gateway URL, the destination and
 * source service configs, and the handshake DTO for that destination.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Arguments
{
    public class MELDADEXFlashOutputWireInitArgument : MELDADEXFlashComponentInitArgument
    {
        public string InputGatewayUrl { get; set; }
        public MELDADEXFlashDestinationConfig ToServiceConfig { get; set; }
        public MELDADEXFlashServiceConfig FromServiceConfig { get; set; }
        public IRMHHandshakeDataTransferObject OverseaHandshakeDTO { get; set; }
    }
}
