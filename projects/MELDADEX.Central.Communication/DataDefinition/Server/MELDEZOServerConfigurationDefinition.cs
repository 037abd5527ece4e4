/*
 * Describes the Configuration table for server sync with two relationships: ItemTaxID to the
 * ItemTax table and DefaultTenderID to the Tender table, each through the ID and SyncGuid column
 * names.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerConfigurationDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerConfigurationDefinition() : base("Configuration")
        {
            Relationships = new TableRelationships
            {
                new TableRelationship("ItemTaxID", "ItemTax", ID, SyncGuidField),
                new TableRelationship("DefaultTenderID", "Tender", ID, SyncGuidField)
            };
        }
        #endregion
    }
}
