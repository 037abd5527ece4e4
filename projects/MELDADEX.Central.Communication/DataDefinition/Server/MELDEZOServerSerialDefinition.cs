/*
 * Describes the server Serial table, relating TransactionEntryID to TransactionEntry.ID and ItemID
 * to Item.ID, both listing SyncGuidField; PurchaseOrderEntryDetail in turn links to Serial.ID.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerSerialDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerSerialDefinition() : base(nameof(Serial))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Serial.TransactionEntryID), nameof(TransactionEntry),
            nameof(TransactionEntry.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Serial.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
