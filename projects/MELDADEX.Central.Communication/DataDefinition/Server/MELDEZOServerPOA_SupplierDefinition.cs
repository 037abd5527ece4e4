/*
 * Describes the server POA_Supplier table, relating its own ID column to Supplier.ID, as POA_Item
 * does with Item.ID, and TaxGroupID to ItemTax.ID, both listing SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerPOA_SupplierDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerPOA_SupplierDefinition() : base(nameof(POA_Supplier))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(POA_Supplier.ID), nameof(Supplier),
            nameof(Supplier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(POA_Supplier.TaxGroupID), nameof(ItemTax),
            nameof(ItemTax.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
