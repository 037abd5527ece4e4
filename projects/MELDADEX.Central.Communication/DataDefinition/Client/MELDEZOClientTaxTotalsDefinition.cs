/*
 * Defines the TaxTotals table, linking TaxID to Tax.ID and BatchNumber to Batch.BatchNumber, each
 * relationship carrying SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTaxTotalsDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTaxTotalsDefinition() : base("TaxTotals")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TaxID", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
	}
}
