/*
 * Describes the client ItemClassComponent table, tying each row to an ItemClass through
 * ItemClassID and to an Item through ItemID, both on ID and listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientItemClassComponentDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientItemClassComponentDefinition() : base(nameof(ItemClassComponent))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ItemClassComponent.ItemClassID), nameof(ItemClass), nameof(ItemClass.ID), new[] { SyncGuidField }));
        // The server definition of this table declares the same two links.
        relationships.Add(new TableRelationship(nameof(ItemClassComponent.ItemID), nameof(Item), nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
