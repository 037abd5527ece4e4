/*
 * A data-contract message exchanged between services: a string payload with its package type, plus
 * routing data. The routing data covers the sending service id, source and target destinations,
 * forward destinations and a multiplicity count. Every property marked DataMember is serialized,
 * and the accessors hold no logic, so values travel exactly as set.
 */
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.BaseClasses;
using System;
using System.Runtime.Serialization;

namespace MELDADEX.Framework.Structural.Models
{
    /// <summary>
    /// DataContract serialization includes only members marked DataMember, so a new property must
    /// carry that attribute to be sent.
    /// </summary>
    [DataContract]
    public class MELDADEXDataTransferObject : MELDADEXPocoComponent, IRMHDataTransferObject
    {
        #region Fields

        /// <summary>
        /// This value is used when the gateway send this
        /// package to other servers. This value will maintain during package transportation.
        /// Use to identified package by sender and receiver.
        /// </summary>
        private Guid packageId;

        /// <summary>
        /// The package data of each service
        /// </summary>
        private string package;

        /// <summary>
        /// The MELDADEX Package type of each service (must be sync)
        /// </summary>
        private MELDADEXDataTransferObjectPackageType packageType;

        /// <summary>
        /// Starts at 1 rather than the int default of 0, so a new message has a multiplicity of one
        /// unless the sender changes it.
        /// </summary>
        private int multiple = 1;
        private Guid fromServiceID;
        private int fromDestination;
        private int destination;

        #endregion Fields

        #region Properties

        ///<summary>
        /// This value is used when the gateway send this
        /// package to other servers. This value will maintain during package transportation.
        /// </summary>
        [DataMember]
        public Guid PackageId
        {
            get { return this.packageId; }
            set { this.packageId = value; }
        }

        ///<summary>
        /// The package data of each service
        /// </summary>
        [DataMember]
        public string Package
        {
            get { return this.package; }
            set { this.package = value; }
        }

        ///<summary>
        /// The MELDADEX Package type of each service (must be sync)
        /// </summary>
        [DataMember]
        public MELDADEXDataTransferObjectPackageType PackageType
        {
            get { return this.packageType; }
            set { this.packageType = value; }
        }

        ///<summary>
        /// The service GUID that send this package
        /// </summary>
        [DataMember]
        public Guid FromServiceID
        {
            get { return this.fromServiceID; }
            set { this.fromServiceID = value; }
        }

        /// <summary>
        /// FromDestination and Destination are plain integers with no range checks here.
        /// </summary>
        [DataMember]
        public int FromDestination
        {
            get { return this.fromDestination; }
            set { this.fromDestination = value; }
        }

        [DataMember]
        public int Destination
        {
            get { return this.destination; }
            set { this.destination = value; }
        }

        /// <summary>
        /// This property has no explicit backing field and starts null.
        /// </summary>
        [DataMember]
        public string ForwardDestinations { get; set; }

        [DataMember]
        public int Multiple
        {
            get { return this.multiple; }
            set { this.multiple = value; }
        }

        #endregion Properties
    }
}
