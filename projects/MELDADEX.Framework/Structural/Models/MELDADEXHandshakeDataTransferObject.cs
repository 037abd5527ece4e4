/*
 * A handshake message: the constructor presets the package type to Handshake, and the class adds
 * the sender's URL, name and version as serialized fields.
 */
using MELDADEX.Framework.Enums;
using System.Runtime.Serialization;

namespace MELDADEX.Framework.Structural.Models
{
    [DataContract]
    public class MELDADEXHandshakeDataTransferObject : MELDADEXDataTransferObject, IRMHHandshakeDataTransferObject
    {
        public MELDADEXHandshakeDataTransferObject()
        {
            PackageType = MELDADEXDataTransferObjectPackageType.Handshake;
        }

        [DataMember]
        public string FromServiceUrl { get; set; }

        [DataMember]
        public string FromServiceName { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
