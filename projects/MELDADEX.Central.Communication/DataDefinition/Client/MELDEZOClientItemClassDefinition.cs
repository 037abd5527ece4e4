/*
 * Describes the client ItemClass table with four relationships, to Department, Category, Supplier
 * and Tax, each on that table's ID and listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientItemClassDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientItemClassDefinition() : base(nameof(ItemClass))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(ItemClass.DepartmentID), nameof(Department), nameof(Department.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemClass.CategoryID), nameof(Category), nameof(Category.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemClass.SupplierID), nameof(Supplier), nameof(Supplier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemClass.TaxID), nameof(Tax), nameof(Tax.ID), new[] { SyncGuidField }));

        // Unlike the server ItemClass definition, which names ItemClassComponent and
        // MatrixAttributeDisplayOrder as linked jobs, this one sets none.
        Relationships = relationships;
    }
}
