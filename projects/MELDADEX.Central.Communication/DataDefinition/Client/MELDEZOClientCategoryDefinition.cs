/*
 * Describes the client Category table, relating DepartmentID to Department.ID and listing
 * SyncGuidField, the base class's "SyncGuid" constant, for that relationship.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientCategoryDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientCategoryDefinition() : base(nameof(Category))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Category.DepartmentID), nameof(Department),
            nameof(Department.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
