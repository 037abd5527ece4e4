/*
 * Describes the server Tender table, linking CurrencyID to Currency.ID and listing SyncGuidField;
 * TenderDenominations and both Item definitions point back at Tender.ID.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerTenderDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerTenderDefinition() : base(nameof(Tender))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Tender.CurrencyID), nameof(Currency),
            nameof(Currency.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
