/*
 * Describes the Alias table for server sync, relating its ItemID column to the Item table through
 * the ID and SyncGuid column names.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerAliasDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerAliasDefinition() : base("Alias")
        {
            Relationships = new TableRelationships
            {
                new TableRelationship("ItemID", "Item", ID, SyncGuidField),
            };
        }
        #endregion
    }
}
