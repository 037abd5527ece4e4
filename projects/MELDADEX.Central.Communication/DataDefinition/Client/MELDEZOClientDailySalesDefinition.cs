/*
 * Declares the client DailySales table with an empty relationship set and no linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientDailySalesDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientDailySalesDefinition() : base(nameof(DailySales))
    {
        Relationships = new TableRelationships();
    }
}
