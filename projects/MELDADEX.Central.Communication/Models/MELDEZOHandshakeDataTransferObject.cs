/*
 * Extends the shared handshake contract with a store-active flag that is serialized as a
 * DataMember.
 */
using MELDADEX.Framework.Structural.Models;
using System.Runtime.Serialization;

namespace MELDADEX.Central.Communication.Models
{
    [DataContract]
    public class MELDEZOHandshakeDataTransferObject : MELDADEXHandshakeDataTransferObject
    {
        [DataMember]
        public bool IsStoreActive { get; set; }
    }
}
