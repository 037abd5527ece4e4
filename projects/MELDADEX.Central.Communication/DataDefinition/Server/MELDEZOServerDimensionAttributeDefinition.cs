/*
 * Describes the server DimensionAttribute table, whose DimensionId column is related to
 * Dimension.ID, listing SyncGuidField; nameof(Dimension.ID) contributes just the string "ID".
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerDimensionAttributeDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerDimensionAttributeDefinition() : base(nameof(DimensionAttribute))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(DimensionAttribute.DimensionId), nameof(Dimension),
            nameof(Dimension.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
