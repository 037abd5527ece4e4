/*
 * Describes the server TenderDenominations table, linking TenderID to Tender.ID and listing
 * SyncGuidField; the plural table name comes straight from nameof(TenderDenominations).
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerTenderDenominationsDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerTenderDenominationsDefinition() : base(nameof(TenderDenominations))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(TenderDenominations.TenderID), nameof(Tender),
            nameof(Tender.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
