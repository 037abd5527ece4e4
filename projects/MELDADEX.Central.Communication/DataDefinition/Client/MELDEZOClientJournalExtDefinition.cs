/*
 * Sets up the JournalExt table, whose single relationship links JournalID to Journal.ID and
 * carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientJournalExtDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientJournalExtDefinition() : base("JournalExt")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("JournalID", "Journal", "ID", new[] { SyncGuidField })
		};
	}
}
