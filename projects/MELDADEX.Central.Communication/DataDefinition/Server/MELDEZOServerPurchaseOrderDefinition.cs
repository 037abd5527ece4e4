/*
 * Describes the server PurchaseOrder table with three relationships, each listing SyncGuidField:
 * WorksheetID to Worksheet, SupplierID to Supplier and CurrencyID to Currency, each on the ID
 * column.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerPurchaseOrderDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerPurchaseOrderDefinition() : base(nameof(PurchaseOrder))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(PurchaseOrder.WorksheetID), nameof(Worksheet),
            nameof(Worksheet.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(PurchaseOrder.SupplierID), nameof(Supplier),
            nameof(Supplier.ID), new[] { SyncGuidField }));
        // Currency is also the target of CurrencyID in the server Supplier and Tender definitions.
        relationships.Add(new TableRelationship(nameof(PurchaseOrder.CurrencyID), nameof(Currency),
            nameof(Currency.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
