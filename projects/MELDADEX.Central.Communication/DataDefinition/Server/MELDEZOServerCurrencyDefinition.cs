/*
 * Describes the Currency table for server sync with an empty relationship set, so it declares no
 * references to other tables.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerCurrencyDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerCurrencyDefinition() : base("Currency")
        {
            Relationships = new TableRelationships();
        }
        #endregion
    }
}
