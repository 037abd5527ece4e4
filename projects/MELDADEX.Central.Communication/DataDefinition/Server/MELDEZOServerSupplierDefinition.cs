/*
 * Describes the server Supplier table with one relationship, CurrencyID to Currency.ID, listing
 * SyncGuidField; Supplier is itself a target for ItemClass, Item, PurchaseOrder and SupplierList.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerSupplierDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerSupplierDefinition() : base(nameof(Supplier))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Supplier.CurrencyID), nameof(Currency),
            nameof(Currency.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
