/*
 * Defines the Journal table with three relationships, from CashierID, CustomerID and
 * OrderHistoryID to the ID column of Cashier, Customer and OrderHistory, each carrying
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientJournalDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientJournalDefinition() : base("Journal")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField }),
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField }),
			new TableRelationship("OrderHistoryID", "OrderHistory", "ID", new[] { SyncGuidField })
		};
	}
}
