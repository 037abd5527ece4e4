/*
 * Supplies the shared sync settings for the client table definitions; because it runs before each
 * subclass constructor body, subclasses can use SyncGuidField and then assign Relationships.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public class MELDEZOClientTableDefinition : TableDefinition
{
    public const string SyncGuidField = "SyncGuid";

    public MELDEZOClientTableDefinition(string tableName)
    {
        IgnoredInsertedColumns = new[] { "DBTimeStamp" };
        // Update ignores ID and SyncGuid as well as DBTimeStamp, while insert ignores only
        // DBTimeStamp.
        IgnoredUpdatedColumns = new[] { "DBTimeStamp", "ID", SyncGuidField };
        SyncKeys = new[] { SyncGuidField };
        TableName = tableName;
    }

    public override string TableName { get; protected set; }
}
