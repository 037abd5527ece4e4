/*
 * Describes the server MatrixAttributeDisplayOrder table, linking ItemClassID to ItemClass.ID and
 * listing SyncGuidField; the server ItemClass definition names this table as a linked job.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerMatrixAttributeDisplayOrderDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerMatrixAttributeDisplayOrderDefinition() : base(nameof(MatrixAttributeDisplayOrder))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(MatrixAttributeDisplayOrder.ItemClassID), nameof(ItemClass),
            nameof(ItemClass.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
