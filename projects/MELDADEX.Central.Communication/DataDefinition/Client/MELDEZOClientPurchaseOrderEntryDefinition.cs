/*
 * Defines the PurchaseOrderEntry table, which points up to PurchaseOrder.ID and out to Item.ID and
 * InventoryOffline.ID. Each of these relationships carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientPurchaseOrderEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientPurchaseOrderEntryDefinition() : base("PurchaseOrderEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("PurchaseOrderID", "PurchaseOrder", "ID", new[] { SyncGuidField }),
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("InventoryOfflineID", "InventoryOffline", "ID", new[] { SyncGuidField })
		};
	}
}
