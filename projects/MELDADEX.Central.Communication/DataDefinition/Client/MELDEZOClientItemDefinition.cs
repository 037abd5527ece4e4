/*
 * Describes the client Item table with seven relationships, each matching an ID column on
 * Department, Category, Message, QuantityDiscount, Tax, Supplier or Tender, all listing
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientItemDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientItemDefinition() : base(nameof(Item))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Item.DepartmentID), nameof(Department), nameof(Department.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.CategoryID), nameof(Category), nameof(Category.ID), new[] { SyncGuidField }));
        // MessageID targets Message here, whereas the server Item definition points the same
        // column at ItemMessage.
        relationships.Add(new TableRelationship(nameof(Item.MessageID), nameof(Message), nameof(Message.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.QuantityDiscountID), nameof(QuantityDiscount), nameof(QuantityDiscount.ID), new[] { SyncGuidField }));
        // Likewise TaxID goes to Tax on the client but to ItemTax on the server, and ItemTax in
        // turn links to Tax through ten columns.
        relationships.Add(new TableRelationship(nameof(Item.TaxID), nameof(Tax), nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.SupplierID), nameof(Supplier), nameof(Supplier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.TenderID), nameof(Tender), nameof(Tender.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
