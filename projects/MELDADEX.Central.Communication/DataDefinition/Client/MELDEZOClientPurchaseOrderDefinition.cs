/*
 * Defines the PurchaseOrder table, linking WorksheetID, SupplierID and CurrencyID to the ID column
 * of Worksheet, Supplier and Currency. Every relationship carries SyncGuidField as its extra
 * field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientPurchaseOrderDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientPurchaseOrderDefinition() : base("PurchaseOrder")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("WorksheetID", "Worksheet", "ID", new[] { SyncGuidField }),
			new TableRelationship("SupplierID", "Supplier", "ID", new[] { SyncGuidField }),
			new TableRelationship("CurrencyID", "Currency", "ID", new[] { SyncGuidField })
		};
	}
}
