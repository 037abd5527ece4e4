/*
 * Sets up the SupplierList table, linking ItemID to Item.ID and SupplierID to Supplier.ID, both
 * relationships carrying SyncGuidField as their extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientSupplierListDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientSupplierListDefinition() : base("SupplierList")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("SupplierID", "Supplier", "ID", new[] { SyncGuidField })
		};
	}
}
