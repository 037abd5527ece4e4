/*
 * Describes the server Item table, which has the largest relationship set here with twelve
 * entries, all listing SyncGuidField, plus six linked jobs. Most links match an ID column on
 * another table, but Category is targeted twice, by CategoryID and SubCategoryID. Compared with
 * the client Item definition, MessageID and TaxID point to ItemMessage and ItemTax rather than
 * Message and Tax.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerItemDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerItemDefinition() : base(nameof(Item))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Item.DepartmentID), nameof(Department),
            nameof(Department.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.CategoryID), nameof(Category),
            nameof(Category.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.MessageID), nameof(ItemMessage),
            nameof(ItemMessage.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.QuantityDiscountID), nameof(QuantityDiscount),
            nameof(QuantityDiscount.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.TaxID), nameof(ItemTax),
            nameof(ItemTax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.SupplierID), nameof(Supplier),
            nameof(Supplier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.SubCategoryID), nameof(Category),
            nameof(Category.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.BlockSalesScheduleID), nameof(BlockSalesSchedule),
            nameof(BlockSalesSchedule.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.SaleScheduleID), nameof(SaleSchedule),
            nameof(SaleSchedule.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.TenderID), nameof(Tender),
            nameof(Tender.ID), new[] { SyncGuidField }));
        // ParentItem and TagAlongItem both refer back to Item.ID, so rows of this table relate to
        // other rows of the same table.
        relationships.Add(new TableRelationship(nameof(Item.ParentItem), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Item.TagAlongItem), nameof(Item),
            nameof(Item.ID), new[] { SyncGuidField }));

        Relationships = relationships;
        // Kit, Substitute, POA_Item and SupplierList each have a server definition here whose
        // relationships point back at Item.ID.
        LinkedJobs = new[]
        {
            nameof(Alias),
            nameof(Kit),
            nameof(Substitute),
            nameof(POC_ItemPrice),
            nameof(POA_Item),
            nameof(SupplierList)
        };
    }
}
