/*
 * Describes the server PurchaseOrderEntry table, linking each entry to PurchaseOrder through
 * PurchaseOrderID and to Item through ItemID, both on ID and listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerPurchaseOrderEntryDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerPurchaseOrderEntryDefinition() : base(nameof(PurchaseOrderEntry))
    {
        TableRelationships relationships = new();
        // PurchaseOrderEntryDetail in turn points at this table's ID.
        relationships.Add(new TableRelationship(nameof(PurchaseOrderEntry.PurchaseOrderID), nameof(PurchaseOrder),
            nameof(PurchaseOrder.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(PurchaseOrderEntry.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
