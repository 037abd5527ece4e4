/*
 * Describes the server ShippingService table, linking CarrierID to ShippingCarrier.ID and listing
 * SyncGuidField; the source column name need not match the target table's name.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerShippingServiceDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerShippingServiceDefinition() : base(nameof(ShippingService))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ShippingService.CarrierID), nameof(ShippingCarrier),
            nameof(ShippingCarrier.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
