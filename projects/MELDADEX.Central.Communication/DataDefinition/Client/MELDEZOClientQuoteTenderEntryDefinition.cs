/*
 * Defines the QuoteTenderEntry table, linking OrderID to Order.ID and TenderID to Tender.ID, both
 * relationships carrying SyncGuidField as their extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientQuoteTenderEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientQuoteTenderEntryDefinition() : base("QuoteTenderEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("OrderID", "Order", "ID", new[] { SyncGuidField }),
			new TableRelationship("TenderID", "Tender", "ID", new[] { SyncGuidField })
		};
	}
}
