/*
 * Defines the Store table. Its ParentStoreID points back at Store.ID, so the one relationship
 * targets its own table.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientStoreDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientStoreDefinition() : base("Store")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ParentStoreID", "Store", "ID", new[] { SyncGuidField })
		};
	}
}
