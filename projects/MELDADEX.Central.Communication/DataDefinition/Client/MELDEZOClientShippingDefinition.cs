/*
 * Defines the Shipping table, whose single relationship links OrderHistoryID to OrderHistory.ID
 * and carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientShippingDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientShippingDefinition() : base("Shipping")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("OrderHistoryID", "OrderHistory", "ID", new[] { SyncGuidField })
		};
	}
}
