/*
 * Defines the ScheduleSegment table, whose only relationship links ScheduleID to Schedule.ID and
 * carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientScheduleSegmentDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientScheduleSegmentDefinition() : base("ScheduleSegment")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ScheduleID", "Schedule", "ID", new[] { SyncGuidField })
		};
	}
}
