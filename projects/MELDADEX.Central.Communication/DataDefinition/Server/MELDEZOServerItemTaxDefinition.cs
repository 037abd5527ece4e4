/*
 * Describes the server ItemTax table, whose ten columns TaxID01 through TaxID10 each point at
 * Tax.ID and list SyncGuidField. ItemTax is itself the target of TaxID on the server Item and of
 * TaxGroupID on POA_Item and POA_Supplier.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerItemTaxDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerItemTaxDefinition() : base(nameof(ItemTax))
    {
        TableRelationships relationships = new();
        // Each slot is a separate relationship, so one row can reference up to ten Tax rows, and
        // an eleventh column would need its own Add call.
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID01), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID02), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID03), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID04), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID05), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID06), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID07), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID08), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID09), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));
        // The suffixes 01 to 10 are part of the property names that nameof turns into strings, so
        // they must exist on ItemTax or the code will not compile.
        relationships.Add(new TableRelationship(nameof(ItemTax.TaxID10), nameof(Tax),
            nameof(Tax.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
