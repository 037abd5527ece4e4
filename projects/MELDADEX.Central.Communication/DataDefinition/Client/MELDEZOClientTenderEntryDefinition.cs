/*
 * Defines the TenderEntry table with six relationships. OrderHistoryID, DropPayoutID, TenderID and
 * PaymentID point at the ID column of their tables. TransactionNumber and BatchNumber match
 * Transaction and Batch on columns of the same name. Each carries SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTenderEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTenderEntryDefinition() : base("TenderEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("OrderHistoryID", "OrderHistory", "ID", new[] { SyncGuidField }),
			new TableRelationship("DropPayoutID", "DropPayout", "ID", new[] { SyncGuidField }),
			new TableRelationship("TenderID", "Tender", "ID", new[] { SyncGuidField }),
			new TableRelationship("PaymentID", "Payment", "ID", new[] { SyncGuidField }),
			new TableRelationship("TransactionNumber", "Transaction", "TransactionNumber", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
	}
}
