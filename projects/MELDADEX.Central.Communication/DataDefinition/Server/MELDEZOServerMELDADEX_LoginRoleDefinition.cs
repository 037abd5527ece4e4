/*
 * Describes the server MELDADEX_LoginRole table, relating CashierID to Cashier and both PosRoleID
 * and ManagerRoleID to MELDADEX_ApplicationRole, each on that table's ID and listing
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server;

public sealed class MELDEZOServerMELDADEX_LoginRoleDefinition : MELDEZOServerTableDefinition
{
    public MELDEZOServerMELDADEX_LoginRoleDefinition() : base(nameof(MELDADEX_LoginRole))
    {
        TableRelationships relationships = new();
        relationships.Add(new TableRelationship(nameof(MELDADEX_LoginRole.CashierID), nameof(Cashier),
            nameof(Cashier.ID), new[] { SyncGuidField }));
        relationships.Add(new TableRelationship(nameof(MELDADEX_LoginRole.PosRoleID), nameof(MELDADEX_ApplicationRole),
            nameof(MELDADEX_ApplicationRole.ID), new[] { SyncGuidField }));
        // ManagerRoleID targets the same table and column as PosRoleID but needs its own entry,
        // because each relationship covers one source column.
        relationships.Add(new TableRelationship(nameof(MELDADEX_LoginRole.ManagerRoleID), nameof(MELDADEX_ApplicationRole),
            nameof(MELDADEX_ApplicationRole.ID), new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
