/*
 * Defines the client AccountReceivable table for sync, linking its CustomerID column to
 * Customer.ID and listing SyncGuidField for that relationship.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientAccountReceivableDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientAccountReceivableDefinition() : base(nameof(AccountReceivable))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(AccountReceivable.CustomerID), nameof(Customer),
            nameof(Customer.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
