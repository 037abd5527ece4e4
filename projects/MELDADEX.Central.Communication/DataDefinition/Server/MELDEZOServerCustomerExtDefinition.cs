/*
 * Describes the server CustomerExt table, linking CustomerId to Customer.ID and listing
 * SyncGuidField; the source column is spelled CustomerId, with a lowercase d.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerCustomerExtDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerCustomerExtDefinition() : base(nameof(CustomerExt))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(CustomerExt.CustomerId), nameof(Customer),
            nameof(Customer.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
