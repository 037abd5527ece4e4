/*
 * Describes the server ItemExt table, linking its ItemID column to Item.ID, listing SyncGuidField
 * and setting no linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerItemExtDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerItemExtDefinition() : base(nameof(ItemExt))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ItemExt.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
