/*
 * Describes the client Customer table with four relationships, to AccountType, ShipTo, Cashier and
 * SalesRep, each on that table's ID and listing SyncGuidField, and names ShipTo and CustomerAlias
 * as linked jobs.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientCustomerDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientCustomerDefinition() : base(nameof(Customer))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(Customer.AccountTypeID), nameof(AccountType),
            nameof(AccountType.ID), new[] { SyncGuidField }));
        // PrimaryShipToID targets ShipTo, which also appears as a linked job below.
        relationships.Add(new TableRelationship(nameof(Customer.PrimaryShipToID), nameof(ShipTo),
            nameof(ShipTo.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Customer.CashierID), nameof(Cashier),
            nameof(Cashier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(Customer.SalesRepID), nameof(SalesRep),
            nameof(SalesRep.ID), new[] { SyncGuidField }));

        Relationships = relationships;
        // nameof keeps these job names in step with the types, yielding "ShipTo" and
        // "CustomerAlias".
        LinkedJobs = new[]
        {
            nameof(ShipTo),
            nameof(CustomerAlias)
        };
    }
}
