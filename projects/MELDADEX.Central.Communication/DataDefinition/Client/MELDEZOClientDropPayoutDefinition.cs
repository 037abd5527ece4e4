/*
 * Describes the client DropPayout table, relating it to Cashier, ReasonCode and Batch, with every
 * relationship listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientDropPayoutDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientDropPayoutDefinition() : base(nameof(DropPayout))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(DropPayout.CashierID), nameof(Cashier),
            nameof(Cashier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(DropPayout.ReasonCodeID), nameof(ReasonCode),
            nameof(ReasonCode.ID), new[] { SyncGuidField }));
        // This link matches BatchNumber on both sides instead of an ID column, unlike the Cashier
        // and ReasonCode links above.
        relationships.Add(new TableRelationship(nameof(DropPayout.BatchNumber), nameof(Batch),
            nameof(Batch.BatchNumber), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
