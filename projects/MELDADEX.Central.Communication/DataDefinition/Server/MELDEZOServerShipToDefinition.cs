/*
 * Describes the server ShipTo table, linking CustomerID to Customer.ID and listing SyncGuidField;
 * the client Customer definition names ShipTo among its linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerShipToDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerShipToDefinition() : base(nameof(ShipTo))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ShipTo.CustomerID), nameof(Customer),
            nameof(Customer.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
