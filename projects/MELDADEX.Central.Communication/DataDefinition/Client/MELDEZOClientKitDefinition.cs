/*
 * Defines the Kit table. KitItemID and ComponentItemID both point at Item.ID, so one Item table
 * serves both ends of a kit row, each link carrying SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientKitDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientKitDefinition() : base("Kit")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("KitItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("ComponentItemID", "Item", "ID", new[] { SyncGuidField })
		};
	}
}
