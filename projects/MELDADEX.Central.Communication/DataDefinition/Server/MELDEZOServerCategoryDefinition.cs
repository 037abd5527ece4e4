/*
 * Describes the Category table for server sync, relating its DepartmentID column to the Department
 * table through the ID and SyncGuid column names from the base definition.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerCategoryDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerCategoryDefinition() : base("Category")
        {
            Relationships = new TableRelationships
            {
                new TableRelationship("DepartmentID", "Department", ID, SyncGuidField),
            };
        }
        #endregion
    }
}
