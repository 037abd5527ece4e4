/*
 * Declares a cloneable package contract: a string payload with its ID and type, the sending
 * service's ID, integer source and target destinations, forward destinations as one string, and a
 * count.
 */
using System;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Framework.Structural.Models
{
    public interface IRMHDataTransferObject : IRMHPocoComponent, ICloneable
    {
        Guid PackageId { get; set; }
        
        MELDADEXDataTransferObjectPackageType PackageType { get; set; }
        
        string Package { get; set; }

        Guid FromServiceID { get; set; }

        int FromDestination { get; set; }

        int Destination { get; set; }

        string ForwardDestinations { get; set; }
        
        int Multiple { get; set; }
    }
}
