/*
 * Describes the server Substitute table, in which ItemID and SubstituteItemID both point at
 * Item.ID, so each row pairs two Item rows, and each link lists SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerSubstituteDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerSubstituteDefinition() : base(nameof(Substitute))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Substitute.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Substitute.SubstituteItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));


        Relationships = relationships;
    }
}
