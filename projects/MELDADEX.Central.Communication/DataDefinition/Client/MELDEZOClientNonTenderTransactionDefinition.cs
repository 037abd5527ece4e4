/*
 * Defines the NonTenderTransaction table with links to Cashier.ID and ReasonCode.ID. A third link
 * goes to Batch and matches on its BatchNumber column rather than ID. All three carry
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientNonTenderTransactionDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientNonTenderTransactionDefinition() : base("NonTenderTransaction")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("BatchNumber", "Batch", "BatchNumber", new[] { SyncGuidField })
		};
	}
}
