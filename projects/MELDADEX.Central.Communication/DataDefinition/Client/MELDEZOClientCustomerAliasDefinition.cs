/*
 * Describes the client CustomerAlias table, related to Customer through the AccountNumber column
 * on both sides.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientCustomerAliasDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientCustomerAliasDefinition() : base(nameof(CustomerAlias))
    {
        TableRelationships relationships = new();
        // This is the only client relationship here that lists AccountNumber instead of
        // SyncGuidField.
        relationships.Add(new TableRelationship(nameof(CustomerAlias.AccountNumber), nameof(Customer),
            nameof(Customer.AccountNumber), new[] { nameof(CustomerAlias.AccountNumber) }));

        Relationships = relationships;
    }
}
