/*
 * Describes the ItemTax table for client sync. The constructor passes the table name to the base
 * definition and sets ten relationships, TaxID01 through TaxID10, each pointing at Tax.ID with
 * SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientItemTaxDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientItemTaxDefinition() : base("ItemTax")
	{
		// Assigning Relationships here replaces any collection set earlier. The ten slots differ
		// only in their two-digit column suffix, so a further slot would follow the same pattern.
		Relationships = new TableRelationships
		{
			new TableRelationship("TaxID01", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID02", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID03", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID04", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID05", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID06", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID07", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID08", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID09", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxID10", "Tax", "ID", new[] { SyncGuidField })
		};
	}
}
