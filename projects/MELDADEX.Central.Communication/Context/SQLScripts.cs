/*
 * Holds T-SQL batches that each make sure one table exists on a SQL Server database. Each batch
 * creates its table when no object of that name is found, and some batches also upgrade an older
 * layout in place. Every batch checks the schema before it changes anything, so running it again
 * on an up-to-date database does nothing. The batches share no state and can run in any order,
 * except where a batch needs another object to exist first or two batches define the same table.
 */
namespace MELDADEX.Central.Communication.Context
{
    /// <summary>
    /// Each field is a complete batch, not a parameterised command, and is sent whole as one
    /// command text. The fields are plain static strings, so anything that assigns to one changes
    /// what every later caller sends.
    /// </summary>
    public static class SQLScripts
    {
        /// <summary>
        /// Creates the request queue when it is missing; otherwise, only while StoreId is still
        /// nvarchar, converts it to int. The type test in the ELSE branch makes this run once per
        /// database, because afterwards DATA_TYPE is int and the batch does nothing. Rows go to
        /// #Temp, the table is emptied, the column is altered and the rows are copied back, so the
        /// ALTER works on an empty table. For StoreId '12,34', CHARINDEX gives 3 and
        /// SUBSTRING(...,0,3) yields '12', which is stored as 12; a value with no comma is cast
        /// whole.
        /// </summary>
        public static string CentralRequestsHolderClient = @"IF NOT EXISTS (select * from sysobjects where name='CentralRequestsHolderClient' and xtype='U')
    CREATE TABLE [dbo].[CentralRequestsHolderClient](
        [SyncGuid] [uniqueidentifier] NOT NULL,
        [Date] [datetime] NULL,
        [ActionVerb] [nvarchar](100) NULL,
        [Job] [nvarchar](max) NULL,
        [JobResponse] [nvarchar](max) NULL,
        [PriorityLevel] [int] NULL,
        [Acknowledged] [bit] NULL,
        [AcknowledgedDate] [datetime] NULL,
        [CheckQueueServer] [bit] NULL,
        [CheckQueueServerDate] [datetime] NULL,
        [AuthorizedToPushToServer] [bit] NULL,
        [AuthorizedToPushToServerDate] [datetime] NULL,
        [AuthorizedToPushToServerAcknowledged] [bit] NULL,
        [AuthorizedToPushToServerAcknowledgedDate] [datetime] NULL,
        [ProcessingError] [nvarchar](max) NULL,
        [StoreId] [int] NULL,
        [PrerequisitesMissing] [nvarchar](max) NULL
    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];

ELSE
   IF EXISTS(
      SELECT *
      FROM INFORMATION_SCHEMA.COLUMNS
      WHERE 
        TABLE_NAME = 'CentralRequestsHolderClient'
        AND COLUMN_NAME = 'StoreId' AND DATA_TYPE='nvarchar')
    BEGIN

		CREATE TABLE #Temp(
			[SyncGuid] [uniqueidentifier] NOT NULL,
			[Date] [datetime] NULL,
			[ActionVerb] [nvarchar](100) NULL,
			[Job] [nvarchar](max) NULL,
			[JobResponse] [nvarchar](max) NULL,
			[PriorityLevel] [int] NULL,
			[Acknowledged] [bit] NULL,
			[AcknowledgedDate] [datetime] NULL,
			[CheckQueueServer] [bit] NULL,
			[CheckQueueServerDate] [datetime] NULL,
			[AuthorizedToPushToServer] [bit] NULL,
			[AuthorizedToPushToServerDate] [datetime] NULL,
			[AuthorizedToPushToServerAcknowledged] [bit] NULL,
			[AuthorizedToPushToServerAcknowledgedDate] [datetime] NULL,
			[ProcessingError] [nvarchar](max) NULL,
			[StoreId] [int] NULL,
			[PrerequisitesMissing] [nvarchar](max) NULL)

	-- populate to temp
		INSERT INTO #Temp
				SELECT [SyncGuid]
				  ,[Date]
				  ,[ActionVerb]
				  ,[Job]
				  ,[JobResponse]
				  ,[PriorityLevel]
				  ,[Acknowledged]
				  ,[AcknowledgedDate]
				  ,[CheckQueueServer]
				  ,[CheckQueueServerDate]
				  ,[AuthorizedToPushToServer]
				  ,[AuthorizedToPushToServerDate]
				  ,[AuthorizedToPushToServerAcknowledged]
				  ,[AuthorizedToPushToServerAcknowledgedDate]
				  ,[ProcessingError]
			  ,CAST(CASE 
				WHEN CHARINDEX(',',CAST(StoreId as nvarchar)) != 0 
					THEN SUBSTRING(CAST(StoreId as nvarchar), 0, CHARINDEX(',',CAST(StoreId as nvarchar))) 
				ELSE StoreId
			END AS INT) as StoreId
				  ,[PrerequisitesMissing]
			  FROM [dbo].[CentralRequestsHolderClient]

		DELETE CentralRequestsHolderClient

		ALTER TABLE [CentralRequestsHolderClient]
			ALTER COLUMN StoreId int;

		-- populate back from temp to table
		INSERT INTO [CentralRequestsHolderClient]
			SELECT [SyncGuid]
				  ,[Date]
				  ,[ActionVerb]
				  ,[Job]
				  ,[JobResponse]
				  ,[PriorityLevel]
				  ,[Acknowledged]
				  ,[AcknowledgedDate]
				  ,[CheckQueueServer]
				  ,[CheckQueueServerDate]
				  ,[AuthorizedToPushToServer]
				  ,[AuthorizedToPushToServerDate]
				  ,[AuthorizedToPushToServerAcknowledged]
				  ,[AuthorizedToPushToServerAcknowledgedDate]
				  ,[ProcessingError]
				  ,StoreId
				  ,[PrerequisitesMissing]
			FROM #Temp

		-- clean up
		IF(OBJECT_ID('tempdb..#temp') IS NOT NULL)
		BEGIN
			DROP TABLE #Temp
		END

    END
";
        /// <summary>
        /// Create-only: an existing CentralHolderUpstream is never altered, so a column added to
        /// this script reaches only new databases. StoreID is NOT NULL here while SyncGuid may be
        /// null.
        /// </summary>
        public static string CentralHolderUpstream = @"IF NOT EXISTS (select * from sysobjects where name='CentralHolderUpstream' and xtype='U')
CREATE TABLE [dbo].[CentralHolderUpstream](
    [StoreID] [int] NOT NULL,
    [Date] [datetime] NULL,
    [Job] [nvarchar](max) NULL,
    [NotifiedClient] [bit] NULL,
    [NotifiedClientDate] [datetime] NULL,
    [Acknowledged] [bit] NULL,
    [AcknowledgedDate] [datetime] NULL,
    [DownloadedByClient] [bit] NULL,
    [DownloadedByClientDate] [datetime] NULL,
    [DownloadedByClientAcknowledged] [bit] NULL,
    [DownloadedByClientAcknowledgedDate] [datetime] NULL,
    [ProcessedByClient] [bit] NULL,
    [ProcessedByClientDate] [datetime] NULL,
    [SyncGuid] [uniqueidentifier] NULL
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];";
        /// <summary>
        /// Creates GlobalCatalog with a getdate() default on CreatedOn and a clustered index keyed
        /// on StoreId and then SyncGuid, so the rows for one store sit together whatever the index
        /// name's order says. When the table already exists, the ELSE branch only adds the index if
        /// sys.indexes has no entry of that name on this table. That upgrades tables made before
        /// the index and does nothing on reruns; columns and the default constraint are not checked
        /// on that path.
        /// </summary>
        public static string GlobalCatalog = @"
IF NOT EXISTS (select * from sysobjects where name='GlobalCatalog' and xtype='U')
    BEGIN
        CREATE TABLE [dbo].[GlobalCatalog](
                [SyncGuid] [uniqueidentifier] NOT NULL,
                [StoreId] [int] NOT NULL,
                [TableName] [nvarchar](50) NOT NULL,
                [CreatedOn] [datetime] NOT NULL,
                [UpdatedOn] [datetime] NULL,
                [IsActive] [bit] NULL
        ) ON [PRIMARY];
 
        ALTER TABLE dbo.GlobalCatalog ADD  CONSTRAINT DF_GlobalCatalog_CreatedOn  DEFAULT (getdate()) FOR CreatedOn;

        CREATE CLUSTERED INDEX idx_GlobalCatalog_SyncGuidStoreID
            ON dbo.GlobalCatalog
            (StoreId ASC, SyncGuid ASC) 
              WITH
            (SORT_IN_TEMPDB=OFF, DROP_EXISTING=OFF, ONLINE=OFF)
            ON [PRIMARY];
    END
ELSE
    IF NOT EXISTS
    (
      SELECT *
      FROM sys.indexes
      WHERE name='idx_GlobalCatalog_SyncGuidStoreID'
            AND object_id=OBJECT_ID( '[dbo].[GlobalCatalog]' )
    )
        BEGIN
        CREATE CLUSTERED INDEX idx_GlobalCatalog_SyncGuidStoreID
            ON dbo.GlobalCatalog
            (StoreId ASC, SyncGuid ASC) 
              WITH
            (SORT_IN_TEMPDB=OFF, DROP_EXISTING=OFF, ONLINE=OFF)
            ON [PRIMARY];
        END";
        /// <summary>
        /// Creates DependentsHolder with the client-facing flags RequestedByClient, NotifiedClient
        /// and SentToClient. CentralHolderClient creates a table of the same name with
        /// server-facing flags instead. Both batches test only that the name exists, so whichever
        /// runs first on a database fixes the column set and the other skips it.
        /// </summary>
        public static string DependentsHolder = @"
IF  NOT EXISTS (SELECT * FROM sys.objects 
WHERE object_id = OBJECT_ID(N'[dbo].[DependentsHolder]') AND type in (N'U')) 
BEGIN
CREATE TABLE [dbo].[DependentsHolder](
    [SyncGuid] [uniqueidentifier] NOT NULL,
    [OriginalParentSyncGuid] [uniqueidentifier] NOT NULL,
    [Job] [nvarchar](max) NULL,
    [RequestedByClient] [bit] NULL,
    [NotifiedClient] [bit] NULL,
    [Acknowledged] [bit] NULL,
    [SentToClient] [bit] NULL,
    [ParentJobs] [nvarchar](max) NULL)
END;";
        /// <summary>
        /// Creates the failed-package log; on an existing table it widens From and To from one
        /// character to five. Only From is inspected: when From has length 1 both columns are
        /// altered, so a table whose From is already wider is left alone. Widening an nvarchar
        /// keeps existing values, so no copy through a temp table is needed.
        /// </summary>
        public static string CentralFailedDataPackage = @"IF NOT EXISTS (select * from sysobjects where name='CentralFailedDataPackage' and xtype='U')
	CREATE TABLE [dbo].[CentralFailedDataPackage](
		[SyncGuid] [uniqueidentifier] NOT NULL,
		[StoreID] [int] NULL,
		[FailedDate] [datetime] NULL,
		[Job] [nvarchar](max) NULL,
		[Exception] [nvarchar](max) NULL,
		[OriginalEntity] [nvarchar](max) NULL,
		[Retry] [smallint] NULL,
		[LastRetryTime] [datetime] NULL,
		[From] [nvarchar](5) NULL,
		[To] [nvarchar](5) NULL,
		[JobFailedType] [nvarchar](1) NULL
	) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];
ELSE
	IF EXISTS(
		SELECT *
		FROM INFORMATION_SCHEMA.COLUMNS
		WHERE 
		TABLE_NAME = 'CentralFailedDataPackage'
		AND COLUMN_NAME = 'From' AND DATA_TYPE='nvarchar' AND CHARACTER_MAXIMUM_LENGTH = 1)
	BEGIN
		ALTER TABLE [CentralFailedDataPackage]
			ALTER COLUMN [From] [nvarchar](5);
		ALTER TABLE [CentralFailedDataPackage]
			ALTER COLUMN [To] [nvarchar](5);
	END

";
        /// <summary>
        /// Runs two independent checks in one batch: CentralHolderClient is created if missing,
        /// then the server-facing DependentsHolder is created if missing, each whether or not the
        /// other already existed.
        /// </summary>
        public static string CentralHolderClient = @"IF  NOT EXISTS (SELECT * FROM sys.objects 
WHERE object_id = OBJECT_ID(N'[dbo].[CentralHolderClient]') AND type in (N'U')) 
BEGIN
CREATE TABLE [dbo].[CentralHolderClient](
    [SyncGuid] [uniqueidentifier] NOT NULL,
    [Date] [datetime] NULL,
    [Job] [nvarchar](max) NULL,
    [JobResponse] [nvarchar](max) NULL,
    [NotifiedServer] [bit] NULL,
    [NotifiedServerDate] [datetime] NULL,
    [Acknowledged] [bit] NULL,
    [AcknowledgedDate] [datetime] NULL,
    [AuthorizedToPushToServer] [bit] NULL,
    [AuthorizedToPushToServerDate] [datetime] NULL,
    [SentToServer] [bit] NULL,
    [SentToServerDate] [datetime] NULL,
    [SentToServerAcknowledged] [bit] NULL,
    [SentToServerAcknowledgedDate] [datetime] NULL,
    [ProcessedByServer] [bit] NULL,
    [ProcessedByServerDate] [datetime] NULL,
    [ParentJobs] [nvarchar](max) NULL)
END;
IF  NOT EXISTS (SELECT * FROM sys.objects 
WHERE object_id = OBJECT_ID(N'[dbo].[DependentsHolder]') AND type in (N'U')) 
BEGIN
CREATE TABLE [dbo].[DependentsHolder](
    [SyncGuid] [uniqueidentifier] NOT NULL,
    [OriginalParentSyncGuid] [uniqueidentifier] NOT NULL,
    [Job] [nvarchar](max) NULL,
    [RequestedByServer] [bit] NULL,
    [NotifiedServer] [bit] NULL,
    [Acknowledged] [bit] NULL,
    [SentToServer] [bit] NULL,
    [ParentJobs] [nvarchar](max) NULL)
END;";
        /// <summary>
        /// The existence test matches sysobjects by name only, with no type filter, so any object
        /// called WorksheetStoreJob skips creation. On an existing table, StoreID and
        /// WorksheetRecordID2 are each added when INFORMATION_SCHEMA.COLUMNS lacks them.
        /// Each added column carries DEFAULT(0), which fills every existing row with 0 when the
        /// column is added. The primary key on the IDENTITY column ID is nonclustered, so no
        /// clustered index orders the table.
        /// </summary>
        public static string WorksheetStoreJob = @"IF NOT EXISTS (select * from sysobjects where name='WorksheetStoreJob')
CREATE TABLE [dbo].[WorksheetStoreJob](
	[ID] [int] IDENTITY(1,1) NOT NULL,
	[WorksheetStoreID] [int] NOT NULL,
    [WorksheetStyle] [int] NOT NULL,
	[WorksheetRecordID] [int] NULL,
    [JobSyncGuid] [uniqueidentifier] NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000',
    [Status] [int] NOT NULL DEFAULT 0,
	[StoreID] [int] NOT NULL,
	[WorksheetRecordID2] [int] NOT NULL DEFAULT(0),
    CONSTRAINT [PK_WorksheetStoreJob] PRIMARY KEY NONCLUSTERED 
(
	[ID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY];
ELSE
BEGIN
    IF NOT EXISTS(
      SELECT *
      FROM INFORMATION_SCHEMA.COLUMNS
      WHERE 
        TABLE_NAME = 'WorksheetStoreJob'
        AND COLUMN_NAME = 'StoreID')
    BEGIN
      ALTER TABLE WorksheetStoreJob
        ADD [StoreID] [int] NOT NULL DEFAULT(0)
    END
    IF NOT EXISTS(
      SELECT *
      FROM INFORMATION_SCHEMA.COLUMNS
      WHERE 
        TABLE_NAME = 'WorksheetStoreJob'
        AND COLUMN_NAME = 'WorksheetRecordID2')
    BEGIN
      ALTER TABLE WorksheetStoreJob
        ADD [WorksheetRecordID2] [int] NOT NULL DEFAULT(0)
    END

END
";
        /// <summary>
        /// Creates ItemExt, or on an older table adds ItemCustomPropertyXmlData when sys.columns
        /// lacks it. The added column allows NULL, so existing rows simply get NULL and no default
        /// is needed.
        /// </summary>
        public static string ItemExt = @"IF NOT EXISTS (select * from dbo.sysobjects where id=object_id(N'[ItemExt]') and objectproperty(id,N'IsUserTable') = 1 )
CREATE TABLE [dbo].[ItemExt](
	[ID] [int] IDENTITY(1,1) NOT NULL,
	[ItemId] [int] NOT NULL CONSTRAINT [DF_ItemExt_ItemId]  DEFAULT ((0)),
	[XmlData] [xml] NULL,
	[ItemCustomPropertyXmlData] [xml] NULL,
	[SyncGuid] [uniqueidentifier] NOT NULL,
	CONSTRAINT [PK_ItemExt] PRIMARY KEY CLUSTERED 
(
	[ID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]
ELSE
	IF NOT EXISTS (select * from sys.columns where Name = N'ItemCustomPropertyXmlData' and Object_ID = Object_ID(N'ItemExt'))
	BEGIN
		ALTER TABLE ItemExt
		ADD ItemCustomPropertyXmlData xml NULL
	END
";
        /// <summary>
        /// Create-only. The SyncGuid default calls dbo.GenerateSyncGuid(), so that function must
        /// already exist or the CREATE TABLE fails. Inserts that omit SalesRepId, XmlData or
        /// SyncGuid receive the column defaults.
        /// </summary>
        public static string SalesRepExt = @"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[SalesRepExt]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[SalesRepExt] (
  [ID] int  IDENTITY(1,1) NOT NULL,
  [SalesRepId] int DEFAULT 0 NOT NULL,
  [XmlData] xml DEFAULT '' NOT NULL,
  [SyncGuid] uniqueidentifier DEFAULT [dbo].[GenerateSyncGuid]() NOT NULL,
  CONSTRAINT [PK_SalesRepExt] PRIMARY KEY CLUSTERED 
([ID] ASC)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]
";
        /// <summary>
        /// Create-only batch for Worksheet_ItemBlockSales. DBTimeStamp is a timestamp (rowversion)
        /// column that SQL Server sets on every insert and update, so inserts must not supply a
        /// value for it.
        /// </summary>
        public static string Worksheet321 = @"IF NOT EXISTS(select* from dbo.sysobjects where id= object_id(N'[Worksheet_ItemBlockSales]') and objectproperty(id, N'IsUserTable') = 1 )
Create table Worksheet_ItemBlockSales(
[ID][int] IDENTITY(1,1) NOT NULL,
[WorksheetID] [int] NULL,
[ItemID] [int] NULL,
[BlockSalesType] [int] NOT NULL,
[BlockSalesReason] [nvarchar] (30) NOT NULL,
 [BlockSalesScheduleID] [int] NOT NULL,
 [BlockSalesBeforeDate] [datetime] NULL,
[BlockSalesAfterDate] [datetime] NULL,
[DBTimeStamp] [timestamp] NULL,
[SyncGuid] [uniqueidentifier] NULL,
CONSTRAINT[PK_Worksheet_ItemBlockSales] PRIMARY KEY CLUSTERED
(
[ID] ASC
)WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY]
) ON[PRIMARY]";
        /// <summary>
        /// Follows the same pattern as Worksheet321 for Worksheet_ItemDiscount: the table is
        /// created only when absent and never altered, and DBTimeStamp is maintained by the server.
        /// </summary>
        public static string Worksheet322 = @"if not exists (select * from dbo.sysobjects where id=object_id(N'[Worksheet_ItemDiscount]') and objectproperty(id,N'IsUserTable') = 1 )
Create table Worksheet_ItemDiscount(
[ID][int] IDENTITY(1,1) NOT NULL,
[WorksheetID] [int] NULL,
[ItemID] [int] NULL,
[QuantityDiscountID] [int] NULL,
[DBTimeStamp] [timestamp] NULL,
[SyncGuid] [uniqueidentifier] NULL,
CONSTRAINT[PK_Worksheet_ItemDiscount] PRIMARY KEY CLUSTERED
(
[ID] ASC
)WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY]
) ON[PRIMARY]";
    }
}
