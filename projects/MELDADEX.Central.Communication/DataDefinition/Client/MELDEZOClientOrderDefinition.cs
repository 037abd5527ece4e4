/*
 * Defines the Order table, linking CustomerID, ShipToID, SalesRepID and ReasonCodeID to the ID
 * column of their tables, and naming two linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientOrderDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientOrderDefinition() : base("Order")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField }),
			new TableRelationship("ShipToID", "ShipTo", "ID", new[] { SyncGuidField }),
			new TableRelationship("SalesRepID", "SalesRep", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField })
		};
		// These strings are the same names that the OrderEntry and OrderHistory definitions pass
		// to their own base constructors.
		LinkedJobs = new[]
		{
			"OrderEntry",
			"OrderHistory"
		};
	}
}
