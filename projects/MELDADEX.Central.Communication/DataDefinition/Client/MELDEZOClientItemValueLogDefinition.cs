/*
 * Defines the ItemValueLog table, linking its ItemID column to Item.ID with SyncGuidField as the
 * only extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientItemValueLogDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientItemValueLogDefinition() : base("ItemValueLog")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField })
		};
	}
}
