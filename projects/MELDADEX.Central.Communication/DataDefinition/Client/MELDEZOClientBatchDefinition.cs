/*
 * Declares the client Batch table with no relationships, only linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientBatchDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientBatchDefinition() : base(nameof(Batch))
    {
        Relationships = new TableRelationships();
        // These job names are string literals rather than nameof, so renaming a type will not
        // update them.
        LinkedJobs = new[]
        {
            "TenderTotals",
            "TaxTotals"
        };
    }
}
