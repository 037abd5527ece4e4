/*
 * Describes the server PurchaseOrderEntryDetail table, relating PurchaseOrderEntryID to
 * PurchaseOrderEntry.ID and SerialID to Serial.ID, both listing SyncGuidField. With
 * PurchaseOrderEntry and PurchaseOrder this makes a three-level chain.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerPurchaseOrderEntryDetailDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerPurchaseOrderEntryDetailDefinition() : base(nameof(PurchaseOrderEntryDetail))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(PurchaseOrderEntryDetail.PurchaseOrderEntryID), nameof(PurchaseOrderEntry),
            nameof(PurchaseOrderEntry.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(PurchaseOrderEntryDetail.SerialID), nameof(Serial),
            nameof(Serial.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
