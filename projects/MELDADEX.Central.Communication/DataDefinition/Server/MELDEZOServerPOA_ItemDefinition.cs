/*
 * Describes the server POA_Item table with six relationships, each listing SyncGuidField: its own
 * ID to Item.ID, TaxGroupID to ItemTax.ID, and UnitOfMeasure with PurchUOMID1 to PurchUOMID3 to
 * POA_UOM.ID.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerPOA_ItemDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerPOA_ItemDefinition() : base(nameof(POA_Item))
    {
        TableRelationships relationships = new();
        // The source column here is the table's own ID rather than a separate reference column,
        // and its target is Item.ID.
        relationships.Add(new TableRelationship(nameof(POA_Item.ID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(POA_Item.UnitOfMeasure), nameof(POA_UOM),
            nameof(POA_UOM.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(POA_Item.TaxGroupID), nameof(ItemTax),
            nameof(ItemTax.ID), new[] { SyncGuidField }));
        // Together with UnitOfMeasure above, these three columns make four that share POA_UOM.ID
        // as their target.
        relationships.Add(new TableRelationship(nameof(POA_Item.PurchUOMID1), nameof(POA_UOM),
            nameof(POA_UOM.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(POA_Item.PurchUOMID2), nameof(POA_UOM),
            nameof(POA_UOM.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(POA_Item.PurchUOMID3), nameof(POA_UOM),
            nameof(POA_UOM.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
