/*
 * Base for the server table definitions: it stores the table name and applies shared sync rules,
 * with SyncGuid as the sync key and ID and DBTimeStamp left out of inserts.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Server
{
    public class MELDEZOServerTableDefinition : TableDefinition
    {
        #region Fields
        public const string SyncGuidField = "SyncGuid";
        public const string ID = "ID";
        public const string DBTimeStamp = "DBTimeStamp";
        #endregion

        #region Init
        public MELDEZOServerTableDefinition(string tableName)
        {
            IgnoredInsertedColumns = new[] { DBTimeStamp, ID };
            // SyncGuid is also left out of updates, so an update does not rewrite the sync key of
            // an existing row.
            IgnoredUpdatedColumns = new[] { DBTimeStamp, ID, SyncGuidField };
            SyncKeys = new[] { SyncGuidField };
            TableName = tableName;
        }
        #endregion

        #region Override Properties
        public override string TableName { get; protected set; }
        #endregion
    }
}
