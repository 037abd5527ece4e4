/*
 * A reply message that carries an HTTP status code and a status text. The copy constructor takes
 * the routing fields from the request, so the reply keeps its package id and type. Package and
 * ForwardDestinations are not copied and start null.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace MELDADEX.Framework.Structural.Models
{
    [DataContract]
    public class MELDADEXServiceResult : MELDADEXDataTransferObject, IRMHServiceResult
    {
        public MELDADEXServiceResult()
        {
        }

        public MELDADEXServiceResult(IRMHDataTransferObject package)
        {
            PackageId = package.PackageId;
            PackageType = package.PackageType;
            FromServiceID = package.FromServiceID;
            FromDestination = package.FromDestination;
            Destination = package.Destination;
            Multiple = package.Multiple;
        }

        #region Properties

        [DataMember]
        public HttpStatusCode StatusResult { get; set; }

        [DataMember]
        public String StatusMessage { get; set; }

        #endregion Properties
    }
}
