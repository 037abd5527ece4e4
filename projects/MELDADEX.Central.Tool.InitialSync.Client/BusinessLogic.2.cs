/*
 * Matches store table rows to their central counterparts, rewrites the store's SyncGuid values to
 * central's, and reports mismatches. Start sets up the central client and the report, then counts
 * rows per table, reads each non-empty table in pages and enqueues every page to central. Each
 * response is merged into centralData under its table name. The response for the last page number
 * triggers finalization: the merged data is bulk-loaded into a temp table, the store table is
 * updated through a join, duplicates and missing rows are logged, and feedback pages are sent.
 * Completion is polled by a one-second timer that CheckComplete starts and that calls Finish once
 * CentralHelper reports it is free.
 */
using MELDADEX.Central.Communication;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Workers;
using MELDADEX.Central.Tool.InitialSync.Client.Helpers;
using MELDADEX.Central.Tool.InitialSync.Common.DTO;
using MELDADEX.Central.Tool.InitialSync.Common.Helpers;
using MELDADEX.Central.Tool.InitialSync.Common.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public class BusinessLogic : MELDADEXFlashComponent<BusinessLogicInitArgument>
    {
        #region Fields

        /// <summary>
        /// Ticks every second once started; it is started only through CheckComplete and stopped by
        /// its own handler when the queue is free.
        /// </summary>
        private readonly System.Timers.Timer checkCompleteTimer;
        private ReportCreator reportCreator;
        /// <summary>
        /// One console status line per table, created by the first start callback for that table;
        /// finalization and feedback read it by indexer, so the entry must exist before they run.
        /// </summary>
        private Dictionary<string, StatusLine> tablesStatus = new Dictionary<string, StatusLine>();
        /// <summary>
        /// Per table, the first central response is stored as is, and later pages' DataTables are
        /// merged into it.
        /// </summary>
        private ConcurrentDictionary<string, SyncTableResponse> centralData = new ConcurrentDictionary<string, SyncTableResponse>();
        /// <summary>
        /// Row count per page, used both for reading store pages and for sending feedback pages.
        /// </summary>
        private int pageSize = 1000;

        #endregion

        #region .ctor

        /// <summary>
        /// The timer is only wired here, not started, so no completion check runs before the first
        /// CheckComplete call.
        /// </summary>
        public BusinessLogic()
        {
            checkCompleteTimer = new System.Timers.Timer(1000);
            checkCompleteTimer.Elapsed += CheckCompleteTimer_Elapsed;

            ConsoleHelper.Instance.Initialize(this);
        }
        #endregion

        #region Properties

        public int Version => InitArgument.Version;
        public int StoreID => InitArgument.StoreID;
        public bool IsLogInitSync => InitArgument.IsLogInitSync;
        public string CentralRestServerUrl => InitArgument.CentralRestServerUrl;
        public string DbConnectionString => InitArgument.DbConnectionString;
        public string StoreDatabaseName { get; private set; }
        public bool IsRunning { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// CentralHelper and reportCreator are set up before any request is enqueued or error
        /// logged. SynchronizeTables is async void and not awaited, so Start can return while
        /// tables are still being processed; IsRunning stays true until Finish.
        /// </summary>
        public async Task Start(string reportPath)
        {
            CentralHelper.Initialize(CentralRestServerUrl);
            reportCreator = new ReportCreator(reportPath, IsLogInitSync);
            IsRunning = true;
            ConsoleHelper.Instance.ShowHeader();
            SynchronizeTables();
        }

        /// <summary>
        /// Reached from the timer handler after the queue drains; the report is disposed here, so
        /// nothing can log after this call.
        /// </summary>
        public void Finish()
        {
            reportCreator.Dispose();
            IsRunning = false;
            ConsoleHelper.Instance.ShowComplete(IsLogInitSync);
        }

        protected override void OnInitialize(BusinessLogicInitArgument argument)
        {
            base.OnInitialize(argument);

            // Reads the catalog out of the connection string, e.g. "Initial Catalog=StoreDb" gives
            // StoreDatabaseName "StoreDb".
            var connection = new SqlConnectionStringBuilder(DbConnectionString);
            StoreDatabaseName = connection.InitialCatalog;
        }

        private async void SynchronizeTables()
        {
            // The status line is queued while the count query runs, then updated with the table
            // count and dequeued.
            var summaryStatus = new StatusLine($"Retrieve the table summary from the Central client for synchronization with the Central server");
            ConsoleHelper.Instance.QueueStatusLine(summaryStatus);

            //Get table list and page size
            string query = BuildSummaryTableQuery(StoreID, Version);
            var tablesInfo = await DataHelpers.Map<TablePage>(DbConnectionString,
                new SqlCommand(query) { CommandTimeout = RHSqlConnectionHelper.DEFAULT_TIMEOUT });

            summaryStatus.UpdateParameter(0, $"Completed. {tablesInfo.Count} tables found.");
            ConsoleHelper.Instance.DequeueStatusLine(summaryStatus);

            Console.WriteLine();
            // Tables with no rows are only listed; the rest are handled in table-name order, one
            // at a time.
            ProcessEmptyTables(tablesInfo.Where(o => o.PageCount == 0).ToList());
            var tables = tablesInfo.Where(o => o.PageCount > 0).OrderBy(t => t.TableName);
            Console.WriteLine($"{Environment.NewLine}There are {tables.Count()} tables to be synced:");

            //Process
            foreach (var item in tables)
                await GetSyncTable(item);
        }

        /// <summary>
        /// Builds one SELECT per table whose VersionNumber is at least version, joined by UNION.
        /// Each SELECT returns the table name and its row count under the column name PageCount.
        /// For storeId 5 and a table that includes the default store, the filter reads "WHERE
        /// StoreID in (5, 0)". With no matching tables the text is empty.
        /// </summary>
        private string BuildSummaryTableQuery(int storeId, int version)
        {
            var str = new StringBuilder();
            var tables = TableHelper.TableInfos.Values.Where(x => x.VersionNumber >= version);

            foreach (var table in tables)
            {
                if (str.Length > 0)
                {
                    str.AppendLine("UNION");
                }

                // NOLOCK lets the count read the table without waiting on other writers' locks.
                str.Append($"SELECT '{table.TableName}' AS 'TableName', COUNT(1) AS 'PageCount' FROM [dbo].[{table.TableName}] WITH (NOLOCK)");
                if (table.HasStoreId)
                {
                    var storeQueryCondition = (table.IncludeDefaultStoreID ? $"WHERE StoreID in ({storeId}, 0)" : $"WHERE StoreID={storeId}");
                    str.Append($" {storeQueryCondition}");

                }
                str.AppendLine();
            }
            return str.ToString();
        }

        private void ProcessEmptyTables(IList<TablePage> emptyTables)
        {
            if (!emptyTables.Any())
                return;

            Console.WriteLine($"There are {emptyTables.Count()} tables with no data:");
            foreach (var table in emptyTables)
                Console.WriteLine(" - " + table.TableName);
        }

        private async Task GetSyncTable(TablePage tableInfo)
        {

            try
            {
                // PageCount holds a row count, so the page count is rounded up: 2500 rows with
                // pageSize 1000 gives 3 pages, numbered 1 to 3.
                int numOfPage = (int)Math.Ceiling((tableInfo.PageCount / (double)pageSize));
                int page = 1;

                // Each page is read and enqueued without waiting for central's answer to the
                // previous one.
                while (page <= numOfPage)
                {

                    //Get data local
                    var dt = await GetSyncDataTable(tableInfo.TableName, StoreID, page, pageSize);

                    //Sacar la data del server
                    var request = new SyncTableRequest()
                    {
                        Version = Version,
                        StoreID = StoreID,
                        Page = page,
                        TotalPage = numOfPage,
                        TableName = tableInfo.TableName,
                        DataTable = dt
                    };

                    // The string handler deserializes and merges central's answer; the other
                    // handler updates this table's status line. Each loop pass builds a new
                    // request, so each pair of handlers sees its own page.
                    CentralHelper.Enqueue(new CentralApiRequest("Extension/InitialSync/SyncTable", request,
                       (string responseText) => { GotSyncTable(request, responseText); },
                       (centralRequest) => { StartSyncTableRequest(request); }));

                    page++;
                }
            }
            catch (Exception ex)
            {
                // Pages enqueued before the failure stay queued; starting the timer lets the run
                // still end once the queue drains.
                reportCreator.LogError(tableInfo.TableName, ex.ToString());
                CheckComplete();
            }
        }

        /// <summary>
        /// Runs as central's answer for one page arrives; it merges the page into centralData and
        /// finalizes the table after the page whose number equals TotalPage.
        /// </summary>
        private void GotSyncTable(SyncTableRequest request, string responseText)
        {
            try
            {
                var syncResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SyncTableResponse>(responseText);

                var syncObject = $"CentralData{request.TableName}";

                // Uses the same key string as FinalizeProcessedTable, so merging and finalizing
                // for one table go through the same lock key.
                lock (LockHelper.Lock(syncObject))
                {
                    if (!centralData.ContainsKey(request.TableName))
                    {
                        centralData.TryAdd(request.TableName, syncResponse);
                    }
                    else
                    {
                        centralData[request.TableName].DataTable.Merge(syncResponse.DataTable);
                    }
                }

                // Finalization is triggered by the last page number arriving, not by a count of
                // received pages.
                if (request.Page >= request.TotalPage)
                {
                    // The handler is synchronous, so the async finalization is waited on here.
                    FinalizeProcessedTable(request.TableName).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                reportCreator.LogError(request.TableName, ex.ToString());
                CheckComplete();
            }
        }

        private void StartSyncTableRequest(SyncTableRequest request)
        {
            if (!tablesStatus.ContainsKey(request.TableName))
            {
                // PadLeft(30) right-aligns table names so the status lines line up. {0} carries
                // the page or result text, and {1} carries the feedback text.
                var t = new StatusLine($"Synching table {request.TableName.PadLeft(30)} : {{0}} {{1}}",
                    (request.TotalPage > 0 ? $"Requesting page     1 / {request.TotalPage}" : $"Empty"), string.Empty);
                tablesStatus.Add(request.TableName, t);
                ConsoleHelper.Instance.QueueStatusLine(t);
            }
            else
            {
                // "####" prints the page without leading zeros, e.g. page 12 shows as "12".
                tablesStatus[request.TableName].UpdateParameter(0, $"Requesting page {request.Page:####} / {request.TotalPage}");
            }
        }

        private async Task<System.Data.DataTable> GetSyncDataTable(string tableName, int storeId, int page, int pageSize)
        {
            // A new connection is opened for every page and disposed once the page is loaded into
            // a DataTable.
            using (var connection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
            using (var command = RHSqlConnectionHelper.CreateCommand(connection))
            {
                await connection.OpenAsync();
                command.CommandText = GetSyncDataTableQuery(tableName, storeId, page, pageSize);

                using (var reader = await command.ExecuteReaderAsync())
                {
                    var dt = new System.Data.DataTable();
                    dt.Load(reader);

                    return dt;
                }
            }
        }

        private string GetSyncDataTableQuery(string tableName, int storeId, int page, int pageSize)
        {
            var table = TableHelper.TableInfos[tableName];
            // Page 3 with pageSize 1000 skips 2000 rows; Math.Max keeps a page of 0 or below at
            // offset 0.
            int offSet = Math.Max((page - 1) * pageSize, 0);

            // A table-specific query gets @storeId replaced as text and has SyncGuid paging
            // appended. OFFSET/FETCH requires an ORDER BY in SQL Server.
            if (!string.IsNullOrWhiteSpace(table.GetQuery))
                return table.GetQuery.Replace("@storeId", storeId.ToString()) +
                    $" ORDER BY [dbo].[{table.TableName}].[SyncGuid] OFFSET {offSet} ROWS FETCH NEXT {pageSize} ROWS ONLY";

            var storeColumn = string.Empty;
            if (table.HasStoreId)
            {
                storeColumn = (table.IncludeDefaultStoreID ? $"WHERE StoreID in ({storeId}, 0)" : $"WHERE StoreID={storeId}");
            }

            // Without a custom query, only the table's compare columns are read, and the store
            // filter mirrors BuildSummaryTableQuery.
            string compareColumnsQuery = string.Join(",", table.CompareColumns.Select(o => "[" + o + "]"));
            string query = $"SELECT A.{compareColumnsQuery} FROM [dbo].[{table.TableName}] A WITH (NOLOCK) {storeColumn} ORDER BY A.[SyncGuid] OFFSET {offSet} ROWS FETCH NEXT {pageSize} ROWS ONLY";

            return query;
        }

        /// <summary>
        /// On success, completion is signalled later by SendFeedBack or GotSendFeedBack. The empty
        /// and error branches call CheckComplete here.
        /// </summary>
        private async Task FinalizeProcessedTable(string tableName)
        {
            var status = tablesStatus[tableName];
            status.UpdateParameter(0, "Finalizing.");

            if (centralData.ContainsKey(tableName) && centralData[tableName].DataTable.Rows.Count > 0)
            {
                try
                {
                    var updatedRows = 0;
                    using (var conn = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
                    {
                        await conn.OpenAsync();

                        var syncObject = $"CentralData{tableName}";
                        // An await is not allowed inside a lock statement, so the overload that
                        // does the work is waited on synchronously. Both the table key and the
                        // shared "SqlConnection" key are held while it runs.
                        lock (LockHelper.Lock(syncObject))
                        {
                            lock (LockHelper.Lock("SqlConnection"))
                            {
                                updatedRows = FinalizeProcessedTable(conn, tableName).GetAwaiter().GetResult();
                            }
                        }
                    }

                    status.UpdateParameter(0, $"{updatedRows} updated.");
                }
                catch (Exception ex)
                {
                    status.UpdateParameter(0, "Error", ConsoleStatus.Error);
                    reportCreator.LogError(tableName, ex.ToString());
                    CheckComplete();
                }
            }
            else
            {
                status.UpdateParameter(0, "0 updated.", ConsoleStatus.Warning);
                CheckComplete();
            }
        }
        /// <summary>
        /// All statements use the passed connection, because a "#" table in SQL Server exists only
        /// in the session that created it. The central SyncGuid text is converted into
        /// StrongSyncGuid. Unless JoinQuery is set, rows are joined on every column except
        /// SyncGuid, e.g. columns SyncGuid, Code and StoreID give "A.[Code] = T.[Code] AND
        /// A.[StoreID] = T.[StoreID]".
        /// </summary>
        private async Task<int> FinalizeProcessedTable(SqlConnection connection, string tableName)
        {
            var status = tablesStatus[tableName];
            var dataTable = centralData[tableName].DataTable;
            var totalStoreRecords = centralData[tableName].TotalRecords;

            var tempTableName = "#tempInitSync" + tableName;

            //Create table to do the batch update
            try
            {
                await this.SaveCentralDataTable(connection, tempTableName, dataTable);
                await DataHelpers.ExecuteNonQueryAsync(connection, $"UPDATE [{tempTableName}] SET [StrongSyncGuid] = CONVERT(UNIQUEIDENTIFIER, [SyncGuid])");

                //Disable triggers, this is neccessary to avoid creating checksum or trasaction triggers
                var tableInfo = TableHelper.TableInfos[tableName];
                string joinQuery = !string.IsNullOrWhiteSpace(tableInfo.JoinQuery) ? tableInfo.JoinQuery : string.Join(" AND ",
                    dataTable.Columns.Cast<DataColumn>().Where(o => o.ColumnName.ToLower() != "syncguid").Select(o => $"A.[{o.ColumnName}] = T.[{o.ColumnName}]"));
                //Disable trigger
                await DataHelpers.ExecuteNonQueryAsync(connection, $"DISABLE TRIGGER ALL ON [{tableName}]");

                //Batch update based on the columns
                string query = $"UPDATE A SET A.[SyncGuid] = T.[StrongSyncGuid] FROM {tableName} A " +
                    $"INNER JOIN {tempTableName} T ON A.[SyncGuid] <> T.[StrongSyncGuid] AND " + joinQuery;
                // CommandTimeout 0 lets the update run without a time limit. Only store rows whose
                // SyncGuid differs from central's are counted as synced.
                var numOfRecordsSynced = await DataHelpers.ExecuteNonQueryAsync(connection, new SqlCommand(query) { CommandTimeout = 0 });

                //Log not found records on store & server side
                var duplicatedRecords = await this.LogDuplicatesSyncGuid(connection, tableName);
                var notFoundRecordsInCentralDB = await this.LogNotFoundInServer(connection, tableName);

                var syncedRecords = (int)DataHelpers.ExecuteScalar(connection, new SqlCommand($"SELECT COUNT(*) FROM {tempTableName}") { CommandTimeout = 0 });
                // Central's total minus the rows received, e.g. 1200 - 1150 = 50 rows central has
                // that did not come back.
                int notFoundRecordsInStoreDB = totalStoreRecords - syncedRecords;

                await SendFeedBack(connection, tableInfo, tempTableName, numOfRecordsSynced);

                // Any duplicate or missing row on either side marks the table as Warning instead
                // of Completed.
                status.Status = (duplicatedRecords > 0 || notFoundRecordsInCentralDB > 0 || notFoundRecordsInStoreDB > 0) ? ConsoleStatus.Warning : ConsoleStatus.Completed;
                return numOfRecordsSynced;
            }
            finally
            {
                //Enable trigger
                await DataHelpers.ExecuteNonQueryAsync(connection, $"ENABLE TRIGGER ALL ON [{tableName}]");
                //Delete temporary table
                await DataHelpers.ExecuteNonQueryAsync(connection, $"DROP TABLE {tempTableName}");
            }
        }

        /// <summary>
        /// The temp table is created first, then filled by SqlBulkCopy. With no column mappings,
        /// SqlBulkCopy maps by ordinal, and StrongSyncGuid, the last column, stays NULL until the
        /// following update.
        /// </summary>
        private async Task SaveCentralDataTable(SqlConnection connection, string tempTable, DataTable dataTable)
        {
            string query = BuildCreateTableQuery(tempTable, dataTable);
            await DataHelpers.ExecuteNonQueryAsync(connection, query);

            var bulkcopy = new SqlBulkCopy(connection);
            try
            {
                bulkcopy.DestinationTableName = tempTable;
                await bulkcopy.WriteToServerAsync(dataTable);
                bulkcopy.Close();
            }
            finally
            {
                (bulkcopy as IDisposable)?.Dispose();
            }
        }

        private string BuildCreateTableQuery(string tableName, DataTable dataTable)
        {
            var cols = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                var type = SqlValueHelper.GetSqlDbType(column.DataType);

                // NVarChar becomes NVARCHAR(MAX) because a bare NVARCHAR column in SQL Server
                // holds one character. Other types use the upper-cased enum name, e.g. Int gives
                // INT.
                string colName = type == SqlDbType.NVarChar ? $"[{column.ColumnName}] NVARCHAR(MAX)" : $"[{column.ColumnName}] {type.ToString().ToUpper()}";
                cols.Add(colName);
            }
            // Extra column that receives the converted GUID used by the join and the EXCEPT
            // checks.
            cols.Add("[StrongSyncGuid] UNIQUEIDENTIFIER");

            return $"CREATE TABLE {tableName} ({string.Join(",", cols)})";
        }

        private void CheckCompleteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // While requests are still queued, the timer keeps ticking every second and checks
            // again.
            if (CentralHelper.IsFree())
            {
                checkCompleteTimer.Stop();
                Finish();
            }
        }

        private void CheckComplete()
        {
            // Repeated calls from many tables leave an already running timer as it is.
            if (!checkCompleteTimer.Enabled)
            {
                checkCompleteTimer.Start();
            }
        }

        private string GetUpdateQuery(TableInfo table, int storeId)
        {
            if (!string.IsNullOrWhiteSpace(table.JoinQuery))
                return GetSpecialUpdateQuery(table, storeId);

            var parameterIndex = 0;
            var whereFields = new List<string>();
            foreach (string column in table.CompareColumns)
            {
                whereFields.Add($"[{column}] = N'@column{parameterIndex}'");
                parameterIndex++;
            }

            var query = string.Format("UPDATE [dbo].[{0}] SET [SyncGuid]=N'@column{1}' WHERE {2}; {3}",
                table.TableName, parameterIndex, string.Join(" AND ", whereFields), Environment.NewLine);
            return query;
        }

        private string GetSpecialUpdateQuery(TableInfo table, int storeId)
        {
            var query = table.JoinQuery.Replace("@storeId", storeId.ToString());
            return query;
        }

        private string GetCreateTableQuery(string sqlTableName, DataTable dataTable)
        {
            var cols = new List<string>();
            foreach (DataColumn column in dataTable.Columns)
            {
                var type = SqlValueHelper.GetSqlDbType(column.DataType);

                if (type == SqlDbType.NVarChar)
                {
                    cols.Add($"[{column.ColumnName}] NVARCHAR(MAX)");
                }
                else
                {
                    cols.Add($"[{column.ColumnName}] {type.ToString().ToUpper()}");
                }
            }
            cols.Add("[StrongSyncGuid] UNIQUEIDENTIFIER");
            cols.Add("[Updated] BIT DEFAULT 0");

            return $"CREATE TABLE {sqlTableName} ({string.Join(",", cols)})";
        }

        private async Task<int> LogDuplicatesSyncGuid(SqlConnection connection, string tableName)
        {
            // Runs after the update, so it reports SyncGuid values that now appear more than once
            // in the store table. One report entry is written per value, and the count is
            // returned.
            var items = await DataHelpers.QueryAsync<Guid>(connection,
                $"SELECT [SyncGuid] FROM [{tableName}] GROUP BY [SyncGuid] HAVING COUNT(1) > 1");
            
            foreach (var item in items)
            {
                this.reportCreator.LogDuplicate(tableName, item.ToString(), "");
            }
            return items.Count;
        }

        private async Task<int> LogNotFoundInStore(SqlConnection connection, string tableName)
        {
            var items = await DataHelpers.QueryAsync<Guid>(connection,
                $" SELECT [StrongSyncGuid] FROM [#tempInitSync{tableName}]\r\n" +
                $"                            EXCEPT\r\n" +
                $"                        SELECT [SyncGuid] FROM [{tableName}]");

            foreach (var item in items)
            {
                this.reportCreator.LogNotFoundInstore(tableName, item.ToString(), "");
            }
            return items.Count;
        }

        private async Task<int> LogNotFoundInServer(SqlConnection connection, string tableName)
        {
            // EXCEPT gives the distinct store SyncGuids that are absent from central's temp table.
            // It must run on the connection that created the temp table.
            var items = await DataHelpers.QueryAsync<Guid>(connection,
                $" SELECT [SyncGuid] FROM [{tableName}]\r\n" +
                $"                            EXCEPT\r\n" +
                $"                        SELECT [StrongSyncGuid] FROM [#tempInitSync{tableName}]");

            foreach (var item in items)
            {
                this.reportCreator.LogNotFoundInServer(tableName, item.ToString(), "");
            }
            return items.Count;
        }

        private async Task SendFeedBack(SqlConnection connection, TableInfo tableInfo, string tempTableName, int numOfRecordsSynced)
        {
            // Tables with no feedback queries that are not in the global catalog skip feedback and
            // go straight to the completion check.
            if (string.IsNullOrWhiteSpace(tableInfo.FeedBackGetQuery) && string.IsNullOrWhiteSpace(tableInfo.FeedBackUpdateQuery) &&
                !GlobalCatalogHelpers.Contains(tableInfo.TableName))
            {
                CheckComplete();
                return;
            }

            tablesStatus[tableInfo.TableName].UpdateParameter(1, "Waiting for sending feedback.");

            // For 2500 temp rows, pages start at 0, 1000 and 2000, giving three feedback requests.
            var total = (int)DataHelpers.ExecuteScalar(connection, new SqlCommand($"SELECT COUNT(*) FROM {tempTableName}") { CommandTimeout = 0 });
            var from = 0;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = (!string.IsNullOrWhiteSpace(tableInfo.FeedBackGetQuery) ? tableInfo.FeedBackGetQuery :
                    $"SELECT DISTINCT [SyncGuid] FROM {tempTableName} WITH (NOLOCK) ORDER BY [SyncGuid] OFFSET @from ROWS FETCH NEXT @pageSize ROWS ONLY");

                command.Parameters.Add(new SqlParameter("from", SqlDbType.BigInt));
                command.Parameters.Add(new SqlParameter("pageSize", pageSize));

                while (from < total)
                {
                    command.Parameters["from"].Value = from;
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        DataTable dt = new DataTable();
                        dt.Load(reader);

                        var request = new SendFeedbackRequest
                        {
                            Version = Version,
                            StoreID = StoreID,
                            TableName = tableInfo.TableName,
                            DataTable = dt
                        };

                        // Copied because the handlers run after from has moved on. Capturing from
                        // itself would give them a later offset.
                        var pageFrom = from;
                        // The third page is flagged as last because 2500 - 2000 = 500 is not more
                        // than pageSize.
                        CentralHelper.EnqueuePriority(new CentralApiRequest("Extension/InitialSync/SendFeedBack", request,
                           (string responseText) => { GotSendFeedBack(request.TableName, numOfRecordsSynced, (total - pageFrom) <= pageSize); },
                           (centralRequest) => { StartSendFeedBack(request.TableName, pageFrom + request.DataTable.Rows.Count, total); }));

                        from += pageSize;
                    }
                }
            }
        }
        /// <summary>
        /// sentRows is the page offset plus its row count, e.g. 2000 + 500 shows "2500 / 2500
        /// entries."
        /// </summary>
        private void StartSendFeedBack(string table, int sentRows, int total)
        {
            tablesStatus[table].UpdateParameter(1, $"Sending feedback. {sentRows} / {total} entries.");
        }

        /// <summary>
        /// Every answer starts the completion check. Only the page flagged as last writes the final
        /// count and clears the feedback text.
        /// </summary>
        private void GotSendFeedBack(string table, int numOfRecordsSynced, bool isLastPage)
        {
            CheckComplete();
            if (isLastPage)
            {
                var stat = tablesStatus[table];
                stat.UpdateParameter(0, $"{numOfRecordsSynced} updated.");
                stat.UpdateParameter(1, string.Empty);
            }
        }
        #endregion
    }
}
