/*
 * Describes the server Kit table, where KitItemID and ComponentItemID both point at Item.ID, so
 * each kit row ties two Item rows together, each link listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerKitDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerKitDefinition() : base(nameof(Kit))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Kit.KitItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Kit.ComponentItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
