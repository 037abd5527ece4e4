/*
 * Sets up the Payment table with links from CashierID and CustomerID to those tables' ID column,
 * and from BatchNumber to Batch.BatchNumber, each carrying SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientPaymentDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientPaymentDefinition() : base("Payment")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField }),
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
	}
}
