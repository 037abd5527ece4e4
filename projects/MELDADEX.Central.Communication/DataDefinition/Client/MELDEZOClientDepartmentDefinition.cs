/*
 * Declares the client Department table with an empty relationship set and no linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientDepartmentDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientDepartmentDefinition() : base(nameof(Department))
    {
        Relationships = new TableRelationships();
    }
}
