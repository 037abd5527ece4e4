/*
 * Describes the server Shipping table, relating ServiceID to ShippingService.ID and OrderHistoryID
 * to OrderHistory.ID, both listing SyncGuidField; ShippingService in turn links to
 * ShippingCarrier.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerShippingDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerShippingDefinition() : base(nameof(Shipping))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Shipping.ServiceID), nameof(ShippingService),
            nameof(ShippingService.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Shipping.OrderHistoryID), nameof(OrderHistory),
            nameof(OrderHistory.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
