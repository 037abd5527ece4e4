/*
 * Holds SQL Server scripts that stamp sync GUIDs with the store ID: a view and function produce
 * the GUIDs, per-table templates add, default, backfill and index a SyncGuid column, and two
 * checks report 'INVALID STORE ID'. The view must exist before the function bound to it, and the
 * function before any column template calls it. Table templates take the table name as {0}.
 */
namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class DatabasePreparationQueries
    {
        /// <summary>
        /// Returns the row 'INVALID STORE ID' when either object is missing; when both exist it
        /// returns no result set.
        /// </summary>
        public const string CheckDbIsPrepared = @"IF OBJECT_ID('dbo.GetSyncGuidView') IS NULL OR 
OBJECT_ID('dbo.GenerateSyncGuid') IS NULL
BEGIN
SELECT 'INVALID STORE ID';
RETURN ;
END";

        /// <summary>
        /// Only the first row's StoreID is compared; an empty Configuration table yields NULL, the
        /// test is not true, and nothing is returned.
        /// </summary>
        public const string CheckStoreConfiguration = @"IF( (SELECT TOP(1) [StoreID] FROM [dbo].[Configuration])=0)
BEGIN
SELECT 'INVALID STORE ID';
RETURN ;
END";

        /// <summary>
        /// SQL Server forbids NEWID() inside a user-defined function, so the function reads it
        /// through this view; CREATE VIEW must be alone in its batch, hence sp_executesql.
        /// </summary>
        public const string CreateGetSyncGuidView = @"IF OBJECT_ID('dbo.GetSyncGuidView') IS NULL
    EXEC sp_executesql N'CREATE VIEW [dbo].[GetSyncGuidView] WITH SCHEMABINDING as select newid() as new_id';";

        /// <summary>
        /// Keeps StoreID's low 12 bits as three uppercase hex digits in place of the GUID's first
        /// three characters, as SUBSTRING from position 4 keeps the rest; StoreID 300 gives '12C',
        /// and so does 4396, since 4396 &amp; 4095 = 300.
        /// </summary>
        public const string CreateGenerateSyncGuidFunction = @"IF OBJECT_ID('dbo.GenerateSyncGuid') IS NULL
   EXEC sp_executesql
        N'CREATE FUNCTION GenerateSyncGuid()
            RETURNS uniqueidentifier
            WITH SCHEMABINDING AS
            BEGIN
                DECLARE @result as uniqueidentifier;
                DECLARE @originalGuid as UNIQUEIDENTIFIER = (select new_id from [dbo].[GetSyncGuidView]);
                DECLARE @storeID AS INT = (SELECT TOP(1) [StoreID] FROM [dbo].[Configuration]);
                DECLARE @firstBits as nvarchar(3)=FORMAT(@storeID & 4095,''X3'');
                DECLARE @guidString as nvarchar(MAX);
    
                SET @guidString = @firstBits + SUBSTRING(CAST(@originalGuid AS nvarchar(36)),4 , 34 ); 
                SET @result = CAST(@guidString as uniqueidentifier) ;
    
                RETURN @result;      
            END';";

        /// <summary>
        /// Adds a default only when SyncGuid exists without one; otherwise the table is unchanged.
        /// </summary>
        public const string UpdateSyncGuidColumnDefaultForTable = @"
        IF EXISTS(SELECT 1 FROM information_schema.columns WHERE  Table_Schema='dbo' AND Table_Name = '{0}' AND Column_Name = 'SyncGuid' AND Column_Default IS NULL)
            BEGIN
                ALTER TABLE [{0}] ADD DEFAULT (dbo.[GenerateSyncGuid]()) FOR [SyncGuid];
            END";

        /// <summary>
        /// Being NOT NULL with a default, the new column is filled for existing rows as it is
        /// added.
        /// </summary>
        public const string AddSyncGuidColumnsForTable = @"
        IF COL_LENGTH('{0}', 'SyncGuid') IS NULL BEGIN ALTER TABLE [{0}] ADD SyncGuid UNIQUEIDENTIFIER DEFAULT(dbo.[GenerateSyncGuid]()) NOT NULL END;";

        /// <summary>
        /// Rows that already hold a SyncGuid keep it.
        /// </summary>
        public const string UpdateSyncGuidColumnsOnEmptyForTable = "UPDATE [{0}] SET [SyncGuid] = dbo.GenerateSyncGuid() WHERE SyncGuid IS NULL";

        /// <summary>
        /// Dropping first lets a rerun rebuild the index instead of failing on its name.
        /// </summary>
        public const string AddIndexSyncGuidColumnForTable = @"
IF EXISTS  (SELECT * 
                    FROM sys.indexes 
                    WHERE name='idx_{0}_SyncGuid' AND object_id = OBJECT_ID('[{0}]')
                    ) 
                    BEGIN
                        DROP INDEX [idx_{0}_SyncGuid] ON [{0}]
                    END;

  CREATE NONCLUSTERED INDEX [idx_{0}_SyncGuid] ON [{0}]
                    (
                        [SyncGuid] ASC
                    )WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF) ON [PRIMARY]";

        /// <summary>
        /// Leaves no SyncGuid-keyed index here; SyncGuid is only an included column of
        /// IDX_Acknowledged.
        /// </summary>
        public const string AddIndexSyncGuidColumnForCentralRequestsHolderClient = @"
IF EXISTS  (SELECT * 
                    FROM sys.indexes 
                    WHERE name='idx_CentralRequestsHolderClient_SyncGuid' AND object_id = OBJECT_ID('[CentralRequestsHolderClient]')
                    ) 
                    BEGIN
                        DROP INDEX [idx_CentralRequestsHolderClient_SyncGuid] ON [CentralRequestsHolderClient]
                    END;

IF EXISTS  (SELECT * 
                    FROM sys.indexes 
                    WHERE name='IDX_Acknowledged' AND object_id = OBJECT_ID('[CentralRequestsHolderClient]')
                    ) 
                    BEGIN
                        DROP INDEX [IDX_Acknowledged] ON [CentralRequestsHolderClient]
                    END;

CREATE NONCLUSTERED INDEX [IDX_Acknowledged] ON [dbo].[CentralRequestsHolderClient]
([Acknowledged] ASC, [AuthorizedToPushToServer] ASC) 
INCLUDE([SyncGuid], [AcknowledgedDate], [StoreId]) WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];";

        /// <summary>
        /// Both drops run first, so the script can be repeated.
        /// </summary>
        public const string AddIndexSyncGuidColumnForCentralHolderClient = @"
IF EXISTS  (SELECT * 
                    FROM sys.indexes 
                    WHERE name='idx_CentralHolderClient_SyncGuid' AND object_id = OBJECT_ID('[CentralHolderClient]')
                    ) 
                    BEGIN
                        DROP INDEX [idx_CentralHolderClient_SyncGuid] ON [CentralHolderClient]
                    END;

IF EXISTS  (SELECT * 
                    FROM sys.indexes 
                    WHERE name='IDX_SyncGUID_Add' AND object_id = OBJECT_ID('[CentralHolderClient]')
                    ) 
                    BEGIN
                        DROP INDEX [IDX_SyncGUID_Add] ON [CentralHolderClient]
                    END;

CREATE NONCLUSTERED INDEX IDX_SyncGUID_Add ON [dbo].[CentralHolderClient]
([SyncGuid] ASC) 
INCLUDE([NotifiedServer], [ParentJobs]) WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY];";
    }
}
