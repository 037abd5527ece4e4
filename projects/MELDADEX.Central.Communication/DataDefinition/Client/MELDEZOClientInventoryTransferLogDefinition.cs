/*
 * Describes the client InventoryTransferLog table with three relationships, each listing
 * SyncGuidField: ItemID to Item, ReasonCodeID to ReasonCode and CashierID to Cashier.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientInventoryTransferLogDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientInventoryTransferLogDefinition() : base(nameof(InventoryTransferLog))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(InventoryTransferLog.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        // ReasonCode is also a target in the InventoryOffline and DropPayout definitions, each
        // time matched on its ID column.
        relationships.Add(new TableRelationship(nameof(InventoryTransferLog.ReasonCodeID), nameof(ReasonCode),
            nameof(ReasonCode.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(InventoryTransferLog.CashierID), nameof(Cashier),
            nameof(Cashier.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
