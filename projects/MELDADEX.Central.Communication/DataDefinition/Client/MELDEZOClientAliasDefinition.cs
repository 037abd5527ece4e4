/*
 * Describes the client Alias table, relating ItemID to Item.ID; nameof(Item.ID) yields just "ID",
 * so only the column name is passed, not "Item.ID".
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientAliasDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientAliasDefinition() : base(nameof(Alias))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Alias.ItemID), nameof(Item), 
            nameof(Item.ID), new[] { SyncGuidField }));
        Relationships = relationships;
    }
}
