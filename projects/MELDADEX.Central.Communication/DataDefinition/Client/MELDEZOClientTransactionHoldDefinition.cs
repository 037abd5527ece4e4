/*
 * Defines the TransactionHold table, linking CustomerID, SalesRepID, ShipToID and ReasonCodeID to
 * the ID column of Customer, SalesRep, ShipTo and ReasonCode. Each relationship carries
 * SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTransactionHoldDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTransactionHoldDefinition() : base("TransactionHold")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField }),
			new TableRelationship("SalesRepID", "SalesRep", "ID", new[] { SyncGuidField }),
			new TableRelationship("ShipToID", "ShipTo", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField })
		};
	}
}
