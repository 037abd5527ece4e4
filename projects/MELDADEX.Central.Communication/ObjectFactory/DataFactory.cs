/*
 * Writes sync jobs into holder tables of either the central server database or a store's client
 * database. It picks the side from the store ID given to Initialize, where 0 means the central
 * server. Initialize must run before StoreID or IsServerSide is read, and its connection string
 * and store ID sit in static fields shared by every call. AddJobToHolder stamps the business
 * object's destination, then either expands global-catalog, global or group destinations into one
 * CentralHolderUpstream row per target store, or inserts one CentralHolderClient row on the
 * client. Dependent jobs go to DependentsHolder, and on the server they are copied under each new
 * upstream row's guid before the originals are deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Central.Data.Models;
using MELDADEX.Framework.Helpers;
using RequestBOCommandParameter = MELDADEX.Communication.Core.Models.BusinessCommandParameter;

namespace MELDADEX.Central.Communication.ObjectFactory
{
    public static class DataFactory
    {
        public const int GCDestination = -1;

        /// <summary>
        /// Used by every insert or query that is given neither a transaction nor an open
        /// connection.
        /// </summary>
        static string connectionString;
        /// <summary>
        /// Set only by Initialize and read through StoreID, which throws until Initialize has run.
        /// </summary>
        static int storeID;        

        /// <summary>
        /// Built from the store ID in Initialize, so it is null until then.
        /// </summary>
        public static Destination OriginalSource { get; private set; }
        static bool isInitialized = false;

        /// <summary>
        /// Unlike StoreID this does not check initialization, so it returns null before Initialize
        /// runs.
        /// </summary>
        public static string ConnectionString => connectionString;

        /// <summary>
        /// [0] is for Central server.
        /// </summary>
        public static int StoreID
        {
            get
            {
                CheckIsInitailize();
                return storeID;
            }
        }

        /// <summary>
        /// Reads StoreID, so it throws InvalidOperationException if Initialize has not been called.
        /// </summary>
        public static bool IsServerSide { get { return ((int)StoreID) == 0; } }

        public static bool IsInitialized => isInitialized;

        /// <summary>
        /// Because the state is static, calling this again replaces the connection string, store ID
        /// and OriginalSource for every caller.
        /// </summary>
        public static void Initialize(string connectionString, int storeID)
        {
            DataFactory.connectionString = connectionString;
            DataFactory.storeID = storeID;
            OriginalSource = new Destination(storeID);

            isInitialized = true;
        }

        /// <summary>
        /// Client-side dependent row: NotifiedServer, Acknowledged and SentToServer start at 0, and
        /// the job text has its quotes doubled. It always runs on its own connection from the
        /// stored connection string, never inside a caller's transaction.
        /// </summary>
        public static async Task AddToDependentHolder(string compressedString, Guid syncGuid, Guid originalParentSyncGuid)
        {
            var query =
                $"INSERT INTO [dbo].[DependentsHolder]([SyncGuid],[NotifiedServer],[Acknowledged],[SentToServer],[Job], [OriginalParentSyncGuid])" +
                $"VALUES(N'{syncGuid}',0,0,0,'{EscapeSqlString(compressedString)}', N'{originalParentSyncGuid}');";

            await DataHelpers.ExecuteNonQueryAsync(ConnectionString, query);
        }

        public static async Task AddJobToHolder(BusinessObject businessObject, Guid jobSyncGuid, Destination destination, SqlTransaction transaction = null, SqlConnection connection = null)
        {
            // A business object with a null or empty job list writes nothing and keeps its
            // Destination unchanged.
            if (businessObject.Jobs == null || businessObject.Jobs.Count == 0)
            {
                return;
            }
            
            // Set before routing, so both the server and client paths work with the object
            // carrying this destination.
            businessObject.Destination = destination.ToString();

            if (IsServerSide)
            {
                await AddJobToServer(businessObject, jobSyncGuid, destination, transaction, connection);
            }
            else
            {
                await AddJobToClient(businessObject, jobSyncGuid, destination, transaction, connection);
            }            
        }

        /// <summary>
        /// Check application is initialized or not.
        /// </summary>
        /// <returns></returns>
        private static bool CheckIsInitailize()
        {
            if (!isInitialized)
            {
                throw new InvalidOperationException("Please call DataFactory.Inintialize method to initializa DataFactory before using.");
            }

            return true;
        }

        /// <summary>
        /// Returns true only when all three named database objects exist. Any failure to connect or
        /// run the query yields false instead of an exception. It uses the passed connection
        /// string, so it works before Initialize.
        /// </summary>
        public static bool IsClientDatabaseReady(string connectionString)
        {
            var query = @"
                        SELECT CAST(
                                CASE WHEN   OBJECT_ID('dbo.GetSyncGuidView') IS NOT NULL AND
                                            OBJECT_ID('dbo.GenerateSyncGuid') IS NOT NULL AND
                                            OBJECT_ID('dbo.[CentralHolderClient]') IS NOT NULL
                        THEN 1 ELSE 0 END AS BIT)";
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;

                        // The BIT comes back as a boolean; if the scalar is null or not a boolean,
                        // the as cast gives null and the result is false.
                        return (comm.ExecuteScalar() as bool?) ?? false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a model with default property values when the table has no rows or any step
        /// throws.
        /// </summary>
        public static MELDADEXCentralModel GetMELDADEXCentralModel(string connectionString)
        {
            var meldadexCentralModel = new MELDADEXCentralModel();

            var query = @"SELECT XmlData.query('Configuration/ServerURL/text()') as ServerURL,
            XmlData.query('Configuration/CentralMode/text()') as CentralMode FROM CONFIGURATIONEXT";
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;
                        SqlDataReader reader = comm.ExecuteReader();
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // CentralMode is true only for the exact text "1"; for example
                                // "true" or "01" gives false.
                                meldadexCentralModel.CentralMode = reader["CentralMode"].ToString() == "1";
                                meldadexCentralModel.ServerURL = reader["ServerURL"].ToString();
                                // Returning inside the loop means only the first row of
                                // CONFIGURATIONEXT is read.
                                return meldadexCentralModel;
                            }
                        }
                    }
                }
            }
            catch
            {
                return meldadexCentralModel;
            }

            return meldadexCentralModel;
        }

        #region Jobs

        #region Server side

        /// <summary>
        /// Add Command to Server
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="commandParameter"></param>
        /// <param name="syncGuid"></param>
        /// <param name="storeId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static async Task AddCommandToServer(string commandName, RequestBOCommandParameter commandParameter, Guid syncGuid, int storeId, SqlTransaction transaction)
        {
            // Compresses the command into a job and inserts one upstream row for storeId. With a
            // null transaction it falls back to the stored connection string, because no
            // connection is passed.
            await AddJobToServer(DataStringHelper.CompressCommand(commandName, commandParameter, syncGuid), syncGuid, storeId, transaction, null);
        }


        public static async Task AddToServerDependentHolder(string compressedString, Guid syncGuid, Guid originalParentSyncGuid)
        {
            await AddToServerDependentHolder(compressedString, syncGuid, originalParentSyncGuid, null);
        }

        /// <summary>
        /// Server-side counterpart that sets the NotifiedClient and SentToClient flags instead of
        /// the server ones. When a transaction is given, the row commits or rolls back with the
        /// caller's work.
        /// </summary>
        public static async Task AddToServerDependentHolder(string compressedString, Guid syncGuid, Guid originalParentSyncGuid, SqlTransaction transaction)
        {
            var query =
                $"INSERT INTO [dbo].[DependentsHolder]([SyncGuid],[NotifiedClient],[Acknowledged],[SentToClient],[Job], [OriginalParentSyncGuid])" +
                $"VALUES(N'{syncGuid}',0,0,0,'{EscapeSqlString(compressedString)}', N'{originalParentSyncGuid}');";

            if (transaction != null)
            {
                await DataHelpers.ExecuteNonQueryAsync(transaction, query);
            }
            else
            {
                await DataHelpers.ExecuteNonQueryAsync(ConnectionString, query);
            }

        }

        private static async Task AddJobToServer(string compressedString, Guid syncGuid, int storeID)
        {
            await AddJobToServer(compressedString, syncGuid, storeID, null, null);
        }

        /// <summary>
        /// Picks the executor in this order: the transaction, then the open connection, then a new
        /// connection from the stored string.
        /// </summary>
        private static async Task AddJobToServer(string compressedString, Guid syncGuid, int storeID, SqlTransaction transaction, SqlConnection sqlConnection)
        {
            if (transaction != null)
            {
                await DataHelpers.ExecuteNonQueryAsync(transaction, GetAddJobQuery(compressedString, syncGuid, storeID));
            }
            else if(sqlConnection != null)
            {
                await DataHelpers.ExecuteNonQueryAsync(sqlConnection, GetAddJobQuery(compressedString, syncGuid, storeID));
            }else{
                    await DataHelpers.ExecuteNonQueryAsync(ConnectionString, GetAddJobQuery(compressedString, syncGuid, storeID));
            }
        }

        /// <summary>
        ///     Insert Job to database.
        /// </summary>
        /// <param name="businessObject"></param>
        /// <param name="syncGuid"></param>
        /// <param name="destination"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private static async Task AddJobToServer(BusinessObject businessObject, Guid syncGuid, Destination destination, SqlTransaction transaction = null, SqlConnection sqlConnection = null)
        {
            // Destination 0 is the central server itself, so the server cannot address a job to
            // it.
            if (destination.IsToCentral)
            {
                throw new InvalidOperationException("Cannot send job to Central Server (destination = 0) from server.");
            }

            // The originating store is skipped in the global and group branches, so it does not
            // get its own job back.
            int sourceStore = businessObject.OriginalSource;

            // For a global-catalog destination, the first job's table name and SyncGuid field
            // value look up which active stores hold the entity. If there is no SyncGuid field or
            // no matching stores, nothing is written and the method returns quietly.
            if (destination.IsGlobalCatalog)
            {
                Job job = businessObject.Jobs[0];
                string tableName = job.Table;
                string synGuid = string.Empty;

                var syncGuidField = job.Fields.FirstOrDefault(o => o.Name == "SyncGuid");
                if (syncGuidField == null)
                {
                    return;
                }
                else
                {
                    synGuid = syncGuidField.Value;
                }

                // find list storeId by tablename
                var stores = await GetCurrentStoresOfGCEntity(tableName, synGuid);

                if (stores.Count > 0)
                {
                    // The destination is replaced by one built from the found store IDs, and the
                    // checks below route that new destination.
                    destination = new Destination(stores);
                }
                else
                {
                    return;
                }
            }

            // One T-SQL batch walks the active stores with a cursor. For each store other than the
            // source, it inserts an upstream row under a fresh guid and copies every
            // DependentsHolder row filed under the incoming syncGuid to that guid. The originals
            // are then deleted. For example, with active stores 1, 2 and 3 and source 2, the batch
            // makes two upstream rows and two copies of each dependent.
            if (destination.IsGlobalDistribution)
            {
                // Every store gets the same compressed payload here, unlike the group branch,
                // which filters jobs per store.
                string compressedString = DataStringHelper.Compress(businessObject, syncGuid);
                var query =
                    $@"
                            DECLARE @StoreId int
                            DECLARE myCursor CURSOR LOCAL STATIC READ_ONLY FORWARD_ONLY                            
                            FOR (SELECT Id FROM Store WHERE Inactive = 0)
                                OPEN myCursor FETCH NEXT FROM myCursor INTO @StoreId WHILE @@FETCH_STATUS = 0
                                BEGIN 
                                    IF @StoreId != {sourceStore}
                                    BEGIN 
                                        DECLARE @newGuid AS UNIQUEIDENTIFIER = NewID()

                                        INSERT INTO [dbo].[CentralHolderUpstream](
                                            [StoreID],
                                            [Date],
                                            [Job],
                                            [SyncGuid])
                                        VALUES (@StoreId, GETDATE(), '{EscapeSqlString(compressedString)}', @newGuid);

                                        INSERT INTO [dbo].[DependentsHolder]([SyncGuid], [OriginalParentSyncGuid], [Job], [RequestedByClient], [NotifiedClient],[Acknowledged], [SentToClient], [ParentJobs])
                                            (SELECT [SyncGuid], @newGuid, [Job], [RequestedByClient], [NotifiedClient], [Acknowledged], [SentToClient], [ParentJobs] FROM [dbo].[DependentsHolder] WHERE [OriginalParentSyncGuid] = '{syncGuid}')
                                    END

                                    FETCH NEXT FROM myCursor INTO @StoreId

                                END
                            DELETE [dbo].[DependentsHolder] WHERE [OriginalParentSyncGuid] = '{syncGuid}'";

                // This branch does not use sqlConnection; without a transaction it runs on the
                // stored connection string.
                if (transaction != null)
                {
                    await DataHelpers.ExecuteNonQueryAsync(transaction, query);
                }
                else
                {
                    await DataHelpers.ExecuteNonQueryAsync(ConnectionString, query);
                }

            }
            else if (destination.IsStoreGroup)
            {
                // Builds one batch with a BEGIN/END block for each listed store except the source.
                // Each block holds that store's filtered payload, its upstream row and copies of
                // the dependents under a new guid. For example, with list {1, 2, 3} and source 1,
                // the batch has blocks for stores 2 and 3.
                var storeList = destination.StoreList;

                // @newGuid is declared once for the whole batch, and each store block gives it a
                // new value with SET.
                string query = @"
                                DECLARE @newGuid AS UNIQUEIDENTIFIER";

                foreach (var storeID in storeList)
                {
                    if (storeID == sourceStore)
                    {
                        continue;
                    }

                    // Working on a clone lets the job list be filtered per store without changing
                    // the caller's object.
                    BusinessObject bo = businessObject.Clone() as BusinessObject;

                    // Keeps only jobs whose own destination equals Destination.None or contains
                    // this store ID.
                    var storeJobs = businessObject.Jobs.Where(o => Convert.ToBoolean(o.Destination == ((int)Destination.None) || o.Destination.Contains(storeID)));
                    bo.Jobs = new JobCollection(storeJobs);

                    string compressedString = DataStringHelper.Compress(bo, syncGuid);

                    query += $@"
                                BEGIN
                                SET @newGuid = NewID()

                                INSERT INTO [dbo].[CentralHolderUpstream](
                                    [StoreID],
                                    [Date],
                                    [Job],
                                    [SyncGuid])
                                VALUES ({storeID}, GETDATE(), '{EscapeSqlString(compressedString)}', @newGuid);
                    
                                INSERT INTO [dbo].[DependentsHolder]([SyncGuid], [OriginalParentSyncGuid], [Job], [RequestedByClient], [NotifiedClient],[Acknowledged], [SentToClient], [ParentJobs])
                                    (SELECT [SyncGuid], @newGuid, [Job], [RequestedByClient], [NotifiedClient], [Acknowledged], [SentToClient], [ParentJobs] FROM [dbo].[DependentsHolder] WHERE [OriginalParentSyncGuid] = '{syncGuid}')";
                    query += "\r\n                                END";
                }

                // The delete is appended after all blocks, so the original dependents are removed
                // even when every store was skipped.
                query += $@"
                                DELETE[dbo].[DependentsHolder] WHERE[OriginalParentSyncGuid] = '{syncGuid}'";

                if (!string.IsNullOrWhiteSpace(query))
                {
                    if (transaction != null)
                    {
                        await DataHelpers.ExecuteNonQueryAsync(transaction, query);
                    }
                    else if (sqlConnection != null)
                    {
                        await DataHelpers.ExecuteNonQueryAsync(sqlConnection, query);
                    }
                    else
                    {
                        await DataHelpers.ExecuteNonQueryAsync(ConnectionString, query);
                    }
                }
            }
            else if (destination != (int)Destination.None)
            {
                // A single-store destination gets one upstream row that reuses the incoming
                // syncGuid, and its dependents stay where they are. Destination.None falls through
                // every branch and writes nothing.
                BusinessObject bo = businessObject.Clone() as BusinessObject;

                // Same filter as the group branch, applied with the destination's single StoreID.
                var storeJobs = businessObject.Jobs.Where(o => Convert.ToBoolean(o.Destination == ((int)Destination.None) || o.Destination.Contains(destination.StoreID)));
                bo.Jobs = new JobCollection(storeJobs);

                await AddJobToServer(DataStringHelper.Compress(bo, syncGuid), syncGuid, destination.StoreID, transaction, sqlConnection);
            }
        }
        #endregion

        #region Client side
        /// <summary>
        /// Insert job to client database.
        /// </summary>
        /// <param name="compressedString"></param>
        /// <param name="syncGuid"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static async Task AddJobToClient(string compressedString, Guid syncGuid, SqlTransaction transaction = null, SqlConnection sqlConnection = null)
        {
            // This public overload always passes Destination.None.
            await AddJobToClient(compressedString, syncGuid, Destination.None, transaction, sqlConnection);
        }

        private static async Task AddJobToClient(BusinessObject businessObject, Guid syncGuid, Destination destination, SqlTransaction transaction = null, SqlConnection sqlConnection = null)
        {
            await AddJobToClient(DataStringHelper.Compress(businessObject, syncGuid), syncGuid, destination, transaction, sqlConnection);
        }

        /// <summary>
        /// The new row starts with every flag at 0 and an empty JobResponse; Date comes from the
        /// database server's clock.
        /// </summary>
        private static async Task AddJobToClient(string compressedString, Guid syncGuid, Destination destination, SqlTransaction transaction = null, SqlConnection sqlConnection = null)
        {
            var query = $@"
                    INSERT INTO [dbo].[CentralHolderClient]([SyncGuid], [Date], [NotifiedServer], [Acknowledged], [SentToServer], [ProcessedByServer], [Job], [SentToServerAcknowledged], [AuthorizedToPushToServer], [JobResponse])
                    VALUES( N'{syncGuid}', GETDATE(), 0, 0, 0, 0, '{EscapeSqlString(compressedString)}', 0, 0, '');";

            if (transaction != null)
            {
                await DataHelpers.ExecuteNonQueryAsync(transaction, query);
            }
            else if (sqlConnection != null)
            {
                await DataHelpers.ExecuteNonQueryAsync(sqlConnection, query);
            }
            else
            {
                await DataHelpers.ExecuteNonQueryAsync(ConnectionString, query);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds a single-row upstream insert; the guid is written as a quoted literal.
        /// </summary>
        private static string GetAddJobQuery(string compressedString, Guid syncGuid, int storeID)
        {
            return $@"
                        INSERT INTO [CentralHolderUpstream] ([StoreID], [Date], [Job], [SyncGuid])
                        VALUES ({storeID}, GETDATE(), '{EscapeSqlString(compressedString)}', '{syncGuid}');";
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a T-SQL string literal, turning it's
        /// into it''s. A null stays null, and interpolation then renders it as empty text.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Queries only while storesId is null; later calls return the cached list without touching
        /// the database.
        /// </summary>
        private static async Task<List<int>> GetActiveStoresId()
        {
            if (storesId == null)
            {
                var query = $"SELECT Id FROM Store WHERE Inactive = 0";
                storesId = (await DataHelpers.QueryAsync<int>(ConnectionString, query)).ToList();
            }

            return storesId;
        }

        /// <summary>
        /// Quotes are doubled in both values before they are put into the query. Only rows with
        /// IsActive = 1 count.
        /// </summary>
        private static async Task<List<int>> GetCurrentStoresOfGCEntity(string tableName, string syncGuid)
        {
            string query = @"SELECT [StoreId] FROM [GlobalCatalog] WHERE [IsActive] = 1 AND [TableName] = '" + tableName?.Replace("'", "''") + "' AND [SyncGuid] = '" + syncGuid?.Replace("'", "''") + "'";

            return (await DataHelpers.QueryAsync<int>(ConnectionString, query)).ToList();
        }


        /// <summary>
        /// Filled by whichever of GetActiveStoresId or GetActiveStoresIdByGroup runs first, and
        /// then returned by both.
        /// </summary>
        static List<int> storesId;
        /// <summary>
        /// The group ID is put into the query as an integer, and the query runs only while storesId
        /// is still null.
        /// </summary>
        private static async Task<IEnumerable<int>> GetActiveStoresIdByGroup(int storeGroupID)
        {
            if (storesId == null)
            {
                var query = $"SELECT [StoreID] FROM [MELDADEX_StoreGroupStoreList] WHERE [StoreGroupID] = {storeGroupID}";
                storesId = (await DataHelpers.QueryAsync<int>(ConnectionString, query)).ToList();
            }

            return storesId;
        }
    }
}
