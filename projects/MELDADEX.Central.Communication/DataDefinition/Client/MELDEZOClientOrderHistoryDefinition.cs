/*
 * Defines the OrderHistory table, linking OrderID and CashierID by ID and BatchNumber to
 * Batch.BatchNumber.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientOrderHistoryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientOrderHistoryDefinition() : base("OrderHistory")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("OrderID", "Order", "ID", new[] { SyncGuidField }),
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
		// Batch and TenderEntry are listed as linked jobs by the same strings their definitions
		// pass as table names.
		LinkedJobs = new[]
		{
			"Batch",
			"TenderEntry"
		};
	}
}
