/*
 * Describes the CustomerAlias table for server sync, relating its AccountNumber column to the
 * Customer table by AccountNumber on both sides rather than by ID and SyncGuid.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerCustomerAliasDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerCustomerAliasDefinition() : base("CustomerAlias")
        {
            Relationships = new TableRelationships
            {
                new TableRelationship("AccountNumber", "Customer", "AccountNumber", "AccountNumber"),
            };
        }
        #endregion
    }
}
