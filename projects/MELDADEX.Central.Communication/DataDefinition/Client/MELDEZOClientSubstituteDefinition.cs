/*
 * Defines the Substitute table, where ItemID and SubstituteItemID both point at Item.ID, so each
 * row refers to two rows of the same Item table.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientSubstituteDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientSubstituteDefinition() : base("Substitute")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("SubstituteItemID", "Item", "ID", new[] { SyncGuidField })
		};
	}
}
