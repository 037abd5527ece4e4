/*
 * Defines the Transaction table, linking ShipToID, CustomerID and CashierID by ID and BatchNumber
 * to Batch.BatchNumber, each with SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTransactionDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTransactionDefinition() : base("Transaction")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ShipToID", "ShipTo", "ID", new[] { SyncGuidField }),
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField }),
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
		// TransactionEntry, the only linked job, is the name its own definition passes to the base
		// constructor.
		LinkedJobs = new[]
		{
			"TransactionEntry"
		};
	}
}
