/*
 * Sets up the Serial table, linking TransactionEntryID to TransactionEntry.ID and ItemID to
 * Item.ID, each relationship carrying SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientSerialDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientSerialDefinition() : base("Serial")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TransactionEntryID", "TransactionEntry", "ID", new[] { SyncGuidField }),
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField })
		};
	}
}
