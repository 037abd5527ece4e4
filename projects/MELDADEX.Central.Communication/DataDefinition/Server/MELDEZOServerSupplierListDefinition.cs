/*
 * Describes the server SupplierList table, relating ItemID to Item.ID and SupplierID to
 * Supplier.ID, both listing SyncGuidField; the server Item definition names SupplierList as a
 * linked job.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerSupplierListDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerSupplierListDefinition() : base(nameof(SupplierList))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(SupplierList.ItemID), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(SupplierList.SupplierID), nameof(Supplier),
            nameof(Supplier.ID),new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
