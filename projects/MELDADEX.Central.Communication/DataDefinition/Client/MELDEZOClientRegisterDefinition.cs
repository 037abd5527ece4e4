/*
 * Defines the Register table, whose Receipt2ID and Receipt1ID columns both point at Receipt.ID.
 * Receipt2ID comes first in the collection, and both links carry SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientRegisterDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientRegisterDefinition() : base("Register")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("Receipt2ID", "Receipt", "ID", new[] { SyncGuidField }),
			new TableRelationship("Receipt1ID", "Receipt", "ID", new[] { SyncGuidField })
		};
	}
}
