/*
 * Describes the client InventoryOffline table with three relationships, each listing
 * SyncGuidField: ItemID to Item, ReasonCodeID to ReasonCode and PurchaseOrderID to PurchaseOrder.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientInventoryOfflineDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientInventoryOfflineDefinition() : base(nameof(InventoryOffline))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(InventoryOffline.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(InventoryOffline.ReasonCodeID), nameof(ReasonCode),
            nameof(ReasonCode.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(InventoryOffline.PurchaseOrderID), nameof(PurchaseOrder),
            nameof(PurchaseOrder.ID), new[] { SyncGuidField }));

        // Relationships is assigned once, after the local list holds all three entries, so the
        // property never holds a partly built set.
        Relationships = relationships;
    }
}
