/*
 * Describes the Customer table for server sync: PrimaryShipToID, CashierID and SalesRepID relate
 * to ShipTo, Cashier and SalesRep through ID and SyncGuid, and ShipTo and CustomerAlias are listed
 * as linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public sealed class MELDEZOServerCustomerDefinition : MELDEZOServerTableDefinition
    {
        #region Init
        public MELDEZOServerCustomerDefinition() : base("Customer")
        {
            Relationships = new TableRelationships
            {
                new TableRelationship("PrimaryShipToID", "ShipTo", ID, SyncGuidField),
                new TableRelationship("CashierID", "Cashier", ID, SyncGuidField),
                new TableRelationship("SalesRepID", "SalesRep", ID, SyncGuidField),
            };
            LinkedJobs = new[] {
                "ShipTo",
                "CustomerAlias"
            };
        }
        #endregion
    }
}
