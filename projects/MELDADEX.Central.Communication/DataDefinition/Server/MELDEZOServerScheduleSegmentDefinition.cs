/*
 * Describes the server ScheduleSegment table, linking ScheduleID to Schedule.ID, listing
 * SyncGuidField and setting no linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerScheduleSegmentDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerScheduleSegmentDefinition() : base(nameof(ScheduleSegment))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ScheduleSegment.ScheduleID), nameof(Schedule),
            nameof(Schedule.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
