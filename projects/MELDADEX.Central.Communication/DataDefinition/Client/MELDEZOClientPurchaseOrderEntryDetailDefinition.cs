/*
 * Defines the PurchaseOrderEntryDetail table, one level below PurchaseOrderEntry. It links
 * PurchaseOrderEntryID to that table's ID, SerialID to Serial.ID and InventoryOfflineID to
 * InventoryOffline.ID, all with SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientPurchaseOrderEntryDetailDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientPurchaseOrderEntryDetailDefinition() : base("PurchaseOrderEntryDetail")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("PurchaseOrderEntryID", "PurchaseOrderEntry", "ID", new[] { SyncGuidField }),
			new TableRelationship("SerialID", "Serial", "ID", new[] { SyncGuidField }),
			new TableRelationship("InventoryOfflineID", "InventoryOffline", "ID", new[] { SyncGuidField })
		};
	}
}
