/*
 * Defines the TenderTotals table, linking TenderID to Tender.ID and BatchNumber to
 * Batch.BatchNumber. It has the same shape as TaxTotals, with Tender in place of Tax.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTenderTotalsDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTenderTotalsDefinition() : base("TenderTotals")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TenderID", "Tender", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
	}
}
