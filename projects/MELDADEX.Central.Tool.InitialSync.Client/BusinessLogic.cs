/*
 * Runs a store's first synchronization against the central server, one table at a time. It counts
 * local rows per table and queues one server request per 5000-row page, each paired with the same
 * page of local rows. Returned pages are bulk-copied into a tempInitSync staging table. After the
 * last page, local SyncGuid values are rewritten to the server's through a column join, and
 * duplicates and missing GUIDs are logged. Feedback pages are then sent back. Shared dictionaries
 * keyed by table name hold the per-table progress between callbacks, and a one-second timer calls
 * Finish once the queue is idle and every status line is reported.
 */
using Newtonsoft.Json;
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
using Timer = System.Timers.Timer;

namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public class BusinessLogic : MELDADEXFlashComponent<BusinessLogicInitArgument>
    {
        /// <summary>
        /// Created stopped; CheckComplete starts it, and its one-second tick stops it again just
        /// before calling Finish.
        /// </summary>
        private readonly Timer checkCompleteTimer;
        /// <summary>
        /// Created in Start and disposed in Finish; every error, duplicate and
        /// not-found entry is written through it.
        /// </summary>
        private ReportCreator reportCreator;

        /// <summary>
        /// One status line per table name, created by StartSyncTableRequest on that table's first
        /// request. Later callbacks look lines up by indexer, so a table must have a line before
        /// its response arrives.
        /// </summary>
        private ConcurrentDictionary<string, TableStatusLine> tablesStatusLines = new ConcurrentDictionary<string, TableStatusLine>();

        /// <summary>
        /// Page counters shared by two flows under different keys: the plain table name counts
        /// server pages stored by GotSyncTable, and the tempInitSync name counts feedback pages
        /// read in SendFeedBack. Each entry is removed once its count reaches the total, so a new
        /// run starts again from one.
        /// </summary>
        private ConcurrentDictionary<string, int> receivedPages { get; set; } = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Page size for server requests, the matching local page queries and feedback pages alike;
        /// changing it changes all three together.
        /// </summary>
        private int pageSize = 5000;

        public BusinessLogic()
        {
            // Nothing calls Start on the timer here; it only begins ticking once some table
            // finishes and calls CheckComplete.
            checkCompleteTimer = new Timer(1000);
            checkCompleteTimer.Elapsed += CheckCompleteTimer_Elapsed;

            ConsoleHelper.Instance.Initialize(this);
        }

        /// <summary>
        /// These accessors read InitArgument, which is received in OnInitialize, so they hold the
        /// values only after initialization.
        /// </summary>
        public int Version
        {
            get { return InitArgument.Version; }
        }

        public int StoreID
        {
            get { return InitArgument.StoreID; }
        }

        public bool IsLogInitSync
        {
            get { return InitArgument.IsLogInitSync; }
        }

        public string CentralRestServerUrl
        {
            get { return InitArgument.CentralRestServerUrl; }
        }

        public string DbConnectionString
        {
            get { return InitArgument.DbConnectionString; }
        }

        public string StoreKey
        {
            get { return InitArgument.StoreKey; }
        }

        public string StoreDatabaseName { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// CentralHelper must be initialized before SynchronizeTables queues any request, and
        /// reportCreator must exist before any table can log an error. SynchronizeTables is async
        /// void, so Start returns as soon as it first awaits; the end of the run is signalled later
        /// by Finish, which sets IsRunning back to false.
        /// </summary>
        public async Task Start(string reportPath)
        {
            CentralHelper.Initialize(CentralRestServerUrl, StoreID, StoreKey);

            reportCreator = new ReportCreator(reportPath, IsLogInitSync);

            IsRunning = true;

            ConsoleHelper.Instance.ShowHeader();

            SynchronizeTables();
        }

        /// <summary>
        /// Reached from the timer tick once all work is reported; disposing the report here closes
        /// it for good, so nothing may log after this call.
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

            //Check general connection string information now
            SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(DbConnectionString);
            StoreDatabaseName = sqlConnectionStringBuilder.InitialCatalog;
        }

        /// <summary>
        /// Splits the tables into empty ones, which are only listed, and tables with rows, which
        /// are queued from the fewest rows to the most, with AR_AccountLink moved last.
        /// GetSyncTable only queues requests, so the loop ends long before any data arrives.
        /// </summary>
        private async void SynchronizeTables()
        {
            string query = BuildSummaryTableQuery(StoreID, Version);
            // Despite its name, PageCount holds the row count from the summary query; GetSyncTable
            // turns it into pages.
            List<TablePage> dbTablesSummary = await DataHelpers.Map<TablePage>(DbConnectionString, new SqlCommand(query) { CommandTimeout = RHSqlConnectionHelper.DEFAULT_TIMEOUT });

            StatusLine statusLine = new StatusLine($"Retrieve the table summary from the Central client for synchronization with the Central server. {dbTablesSummary.Count} tables found.");
            ConsoleHelper.Instance.UpdateStatus(statusLine);

            Console.WriteLine();

            ProcessEmptyTables(dbTablesSummary.Where(o => o.PageCount == 0).ToList());

            IOrderedEnumerable<TablePage> responseTables = dbTablesSummary.Where(o => o.PageCount > 0).OrderBy(t => t.TableName);

            Console.WriteLine($"{Environment.NewLine}There are {responseTables.Count()} tables to be synced:");

            IEnumerable<TablePage> lstSortedSyncTables = GetSyncedTablesForSpecialCases(responseTables.OrderBy(t => t.PageCount).ToList());

            foreach (TablePage updateTable in lstSortedSyncTables)
            {
                GetSyncTable(updateTable);
            }
        }

        /// <summary>
        /// Builds one SELECT COUNT per known table whose VersionNumber is at least the requested
        /// version, joined by UNION. Each row carries a different table name, so UNION never merges
        /// two tables' rows. For store 12, a table with IncludeDefaultStoreID counts rows WHERE
        /// StoreID in (12, 0), so shared default rows are included.
        /// </summary>
        private string BuildSummaryTableQuery(int storeId, int version)
        {
            StringBuilder query = new StringBuilder();
            foreach (TableInfo tableInfo in TableHelper.TableInfos.Values.Where(x => x.VersionNumber >= version))
            {
                if (query.Length > 0)
                {
                    query.AppendLine("UNION");
                }
                query.Append($"SELECT '{tableInfo.TableName}' AS 'TableName', COUNT(1) AS 'PageCount' FROM [dbo].[{tableInfo.TableName}] WITH (NOLOCK)");
                if (tableInfo.HasStoreId)
                {
                    string whereClause = tableInfo.IncludeDefaultStoreID ? $"WHERE StoreID in ({storeId}, 0)" : $"WHERE StoreID={storeId}";
                    query.Append($" {whereClause}");
                }
                query.AppendLine();
            }
            return query.ToString();
        }

        /// <summary>
        /// Only prints the names; these tables get no request, no status line and no staging table.
        /// </summary>
        private void ProcessEmptyTables(IList<TablePage> emptyTables)
        {
            if (!emptyTables.Any())
            {
                return;
            }

            Console.WriteLine($"There are {emptyTables.Count} tables with no data:");

            foreach (TablePage tablePage in emptyTables)
            {
                Console.WriteLine($" - {tablePage.TableName}");
            }
        }

        /// <summary>
        /// Queues every page request for one table. Any staging table left by an earlier run is
        /// dropped first, so pages are not appended to stale rows.
        /// </summary>
        private void GetSyncTable(TablePage tableInfo)
        {
            try
            {
                string tempTableName = "tempInitSync" + tableInfo.TableName;
                using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
                {
                    if (IsTableExists(connection, tempTableName))
                    {
                        DataHelpers.ExecuteScalar(connection, $"DROP TABLE {tempTableName}");
                    }

                    // The row count divides into pages by rounding up: 12,345 rows / 5000 = 2.469,
                    // giving pages 1 to 3, the last holding 2,345 rows.
                    int totalPage = (int)Math.Ceiling(tableInfo.PageCount / (double)pageSize);

                    for (int page = 1; page <= totalPage; page++)
                    {
                        SyncTableRequest request = new SyncTableRequest
                        {
                            Version = Version,
                            StoreID = StoreID,
                            Page = page,
                            TotalPage = totalPage,
                            TableName = tableInfo.TableName,
                        };

                        // The first callback passes the server's response text to GotSyncTable;
                        // the second passes this request to StartSyncTableRequest, which creates
                        // or refreshes the table's status line.
                        CentralApiRequest centralGetTableRequest = new CentralApiRequest("Extension/InitialSync/SyncTable",
                                                                                 request,
                                                                                 responseText =>
                                                                                 {
                                                                                     GotSyncTable(request, responseText);
                                                                                 },
                                                                                  centralRequest =>
                                                                                  {
                                                                                      StartSyncTableRequest(request);
                                                                                  });

                        CentralHelper.Enqueue(centralGetTableRequest,
                                              centralApiRequest =>
                                              {
                                                  // The request is rebuilt from its JSON content, so
                                                  // the local page read by GetSyncDataTable uses the
                                                  // table, store and page carried in that content.
                                                  SyncTableRequest syncTableRequest = JsonConvert.DeserializeObject<SyncTableRequest>(centralApiRequest.Content);

                                                  return GetSyncDataTable(syncTableRequest.TableName, syncTableRequest.StoreID, syncTableRequest.Page, pageSize);
                                              });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and queueing goes on with the later tables in
                // SynchronizeTables' loop.
                reportCreator.LogError(tableInfo.TableName, ex.ToString());
                CheckComplete();
            }
        }

        /// <summary>
        /// Handles one page from the server: stores it in the staging table and, when the table's
        /// page count reaches TotalPage, finalizes the table. Pages may arrive in any order,
        /// because only their count is checked, not their numbers.
        /// </summary>
        private void GotSyncTable(SyncTableRequest request, string responseText)
        {
            SyncTableResponse response = null;

            try
            {
                response = JsonConvert.DeserializeObject<SyncTableResponse>(responseText);
            }
            catch (Exception ex)
            {
                // A response that cannot be parsed marks the table finished with an error, and its
                // pages are not counted.
                TableStatusLine statusLine = tablesStatusLines[request.TableName];
                statusLine.UpdateParameter(0, $"Can not parse Central response '{responseText}' with error {ex.Message}", ConsoleStatus.Error);
                statusLine.IsFinished = true;
                CheckComplete();
                return;
            }

            try
            {
                if (response != null)
                {
                    using (DataTable dataTable = response.DataTable)
                    using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
                    {
                        connection.Open();

                        string tempTable = $"tempInitSync{request.TableName}";

                        // Per-table lock, also taken by FinalizeProcessedTable, so two pages of
                        // one table never bulk-copy, bump the counter or convert GUIDs at the same
                        // time.
                        lock (LockHelper.Lock("CentralData" + request.TableName))
                        {
                            if (dataTable.Rows.Count > 0)
                            {
                                SaveCentralDataTable(connection, tempTable, dataTable);
                            }

                            if (!receivedPages.ContainsKey(request.TableName))
                            {
                                receivedPages.TryAdd(request.TableName, 1);
                            }
                            else
                            {
                                receivedPages[request.TableName] = receivedPages[request.TableName] + 1;
                            }

                            // Only rows just copied in still have a NULL StrongSyncGuid, so each
                            // page's SyncGuid text is converted to a UNIQUEIDENTIFIER once. A
                            // value that is not a valid GUID makes the CONVERT fail and sends the
                            // table to the error branch.
                            if (dataTable.Rows.Count > 0)
                            {
                                DataHelpers.ExecuteScalar(connection,
                                                           new SqlCommand($"UPDATE [{tempTable}] SET [StrongSyncGuid] = CONVERT(UNIQUEIDENTIFIER, [SyncGuid]) WHERE [StrongSyncGuid] IS NULL")
                                                           { CommandTimeout = RHSqlConnectionHelper.DEFAULT_TIMEOUT });
                            }
                        }

                        // With TotalPage 3, the third stored page triggers finalization. The
                        // counter is removed first, so a later run of the same table counts from
                        // one again.
                        if (receivedPages[request.TableName] >= request.TotalPage)
                        {
                            receivedPages.Remove(request.TableName, out int value);
                            FinalizeProcessedTable(request.TableName, response.TotalRecords).GetAwaiter().GetResult();
                        }
                    }
                }
                else
                {
                    // A null response is treated as a finished table with nothing
                    // updated, and the completion timer is started.
                    TableStatusLine statusLine = tablesStatusLines[request.TableName];
                    statusLine.UpdateParameter(0, "0 updated.", ConsoleStatus.Warning);
                    statusLine.IsFinished = true;
                    CheckComplete();
                }
            }
            catch (Exception ex)
            {
                reportCreator.LogError(request.TableName, ex.ToString());
                TableStatusLine statusLine = tablesStatusLines[request.TableName];
                statusLine.UpdateParameter(0, ex, ConsoleStatus.Error);
                statusLine.IsFinished = true;
                CheckComplete();
            }
            finally
            {
                // Forces a collection after every page, since each response DataTable can hold up
                // to 5000 rows.
                GC.Collect();
            }
        }

        /// <summary>
        /// The first call for a table creates its status line with two slots, {0} for progress and
        /// {1} for feedback, and queues it on the console; later calls only rewrite slot 0 with the
        /// current page number.
        /// </summary>
        private void StartSyncTableRequest(SyncTableRequest request)
        {
            if (!tablesStatusLines.ContainsKey(request.TableName))
            {
                TableStatusLine statusLine = new TableStatusLine(request.TableName,
                                                                 $"Synching table { request.TableName.PadLeft(30)} : {{0}} {{1}}",
                                                                 request.TotalPage > 0 ? $"Requesting page     1 / {request.TotalPage}" : "Empty",
                                                                 string.Empty);

                tablesStatusLines.TryAdd(request.TableName, statusLine);

                ConsoleHelper.Instance.QueueTableStatusLine(statusLine);
            }
            else
            {
                tablesStatusLines[request.TableName]
                    .UpdateParameter(0, $"Requesting page {request.Page:####} / {request.TotalPage}");
            }
        }

        /// <summary>
        /// Reads this store's own copy of one page, using the same query shape and order as the
        /// page requested from the server.
        /// </summary>
        private DataTable GetSyncDataTable(string tableName, int storeId, int page, int pageSize)
        {
            using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
            using (SqlCommand command = RHSqlConnectionHelper.CreateCommand(connection))
            {
                connection.Open();
                command.CommandText = GetSyncDataTableQuery(tableName, storeId, page, pageSize);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    DataTable data = new DataTable();
                    data.Load(reader);
                    return data;
                }
            }
        }

        private string GetSyncDataTableQuery(string tableName, int storeId, int page, int pageSize)
        {
            TableInfo tableInfo = TableHelper.TableInfos[tableName];
            // Page 3 with size 5000 skips 10,000 rows and fetches the next 5000. Max keeps the
            // offset at zero for a page number of zero or less.
            int offsetFrom = Math.Max((page - 1) * pageSize, 0);

            // A table with its own GetQuery gets @storeId replaced as text. The ORDER BY names
            // [dbo].[table].[SyncGuid], so that query must expose the table under its full name.
            if (!string.IsNullOrWhiteSpace(tableInfo.GetQuery))
            {
                return GetSpecialTableQuery(tableInfo).Replace("@storeId", storeId.ToString())
                        + string.Format(" ORDER BY [dbo].[{0}].[SyncGuid] OFFSET {1} ROWS FETCH NEXT {2} ROWS ONLY",
                                       tableInfo.TableName, offsetFrom, pageSize);
            }

            string whereClause = string.Empty;
            if (tableInfo.HasStoreId)
            {
                whereClause = tableInfo.IncludeDefaultStoreID ? $"WHERE StoreID in ({storeId}, 0)" : $"WHERE StoreID={storeId}";
            }
            // Only the table's CompareColumns are read, which are the columns the staging table
            // and the default join in finalization work from.
            string columns = string.Join(",", tableInfo.CompareColumns.Select(o => $"[{o}]"));


            // Ordering by SyncGuid gives OFFSET/FETCH one defined row order across the separate
            // page queries.
            string centralPageQuery = string.Format("SELECT A.{0} FROM [dbo].[{1}] A WITH (NOLOCK) {2} ORDER BY A.[SyncGuid] OFFSET {3} ROWS FETCH NEXT {4} ROWS ONLY",
                                                    columns,
                                                    tableInfo.TableName,
                                                    whereClause,
                                                    offsetFrom,
                                                    pageSize);

            return centralPageQuery;
        }

        /// <summary>
        /// Runs finalization under the table's lock plus one global "SqlConnection" lock, so only
        /// one table finalizes at a time. Both locks are taken in the order table first, then
        /// global. On success the table is not marked finished here; SendFeedBack or
        /// GotSendFeedBack does that.
        /// </summary>
        private async Task FinalizeProcessedTable(string tableName, int totalCentralRecords)
        {
            string tempTableName = $"tempInitSync{tableName}";
            TableStatusLine status = tablesStatusLines[tableName];
            status.UpdateParameter(0, "Finalizing.");
            using (SqlConnection conn = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
            {
                await conn.OpenAsync();
                // A missing or empty staging table means nothing to match, so the branch below
                // drops it and finishes the table with a warning.
                if (IsTableExists(conn, tempTableName) && HasRecordsInTable(conn, tempTableName))
                {
                    try
                    {
                        int numOfRecords = 0;
                        lock (LockHelper.Lock("CentralData" + tableName))
                        {
                            lock (LockHelper.Lock("SqlConnection"))
                            {
                                numOfRecords = FinalizeProcessedTable(conn, tableName, totalCentralRecords).GetAwaiter().GetResult();
                            }
                        }

                        status.UpdateParameter(0, $"{numOfRecords} updated.");
                    }
                    catch (Exception ex)
                    {
                        status.UpdateParameter(0, "Error", ConsoleStatus.Error);
                        reportCreator.LogError(tableName, ex.ToString());
                        status.IsFinished = true;
                        CheckComplete();
                    }
                }
                else
                {
                    if (IsTableExists(conn, tempTableName))
                    {
                        DataHelpers.ExecuteScalar(DbConnectionString, $"DROP TABLE {tempTableName}");
                    }
                    status.UpdateParameter(0, "0 updated.", ConsoleStatus.Warning);
                    status.IsFinished = true;
                    CheckComplete();
                }
            }
        }

        /// <summary>
        /// Rewrites local SyncGuid values to the server's StrongSyncGuid and tallies duplicates,
        /// not-found rows and skipped rows to choose the line's colour. Triggers are disabled
        /// around the work, and the finally block re-enables them even when a step throws.
        /// </summary>
        private async Task<int> FinalizeProcessedTable(SqlConnection connection,
                                                  string tableName,
                                                  int totalCentralRecords)
        {
            TableStatusLine statusLine = tablesStatusLines[tableName];
            string tempTableName = $"tempInitSync{tableName}";

            try
            {
                TableInfo tableInfo = TableHelper.TableInfos[tableName];

                List<string> columns = GetColumnsInTable(tempTableName);
                // Without a JoinQuery, rows match on every staging column except the two GUID
                // columns. With staging columns Code, Name, SyncGuid and StrongSyncGuid this gives
                // "A.[Code] = T.[Code] AND A.[Name] = T.[Name]". "syncguid" is compared
                // lowercased, while StrongSyncGuid must match exactly.
                string joinQuery = !string.IsNullOrWhiteSpace(tableInfo.JoinQuery) ? tableInfo.JoinQuery : string.Join(" AND ", columns.Where(o => o.ToLower() != "syncguid" && o != "StrongSyncGuid").Select(o => $"A.[{o}] = T.[{o}]"));

                await DataHelpers.ExecuteNonQueryAsync(connection, $"DISABLE TRIGGER ALL ON [{tableName}]");

                // Only rows whose SyncGuid differs from the server's are touched, so the
                // affected-row count is the number of rows actually changed. A CommandTimeout of 0
                // lets the update run without a time limit.
                string centralFinalQuery = $"UPDATE A SET A.[SyncGuid] = T.[StrongSyncGuid] FROM {tableName} A INNER JOIN {tempTableName} T ON A.[SyncGuid] <> T.[StrongSyncGuid] AND {joinQuery}";

                int numOfRecordsSynced = await DataHelpers.ExecuteNonQueryAsync(connection,
                                                                  new SqlCommand(centralFinalQuery) { CommandTimeout = 0 });

                // Runs after the rewrite, so it finds local GUIDs that now occur more than once,
                // for example when two server rows matched the same local row.
                int duplicatedRecords = await LogDuplicatesSyncGuid(connection, tableName);

                int notFound = await LogNotFoundInServer(connection, tableName);


                int numberOfTempTableRecord = (int)DataHelpers.ExecuteScalar(connection, 
                    new SqlCommand($"SELECT COUNT(*) FROM {tempTableName}") { CommandTimeout = 0 });
                // The server's total minus the staged rows: 12,345 reported against 12,300 staged
                // gives 45 skipped, which turns the line to Warning.
                int skipped = totalCentralRecords - numberOfTempTableRecord;

                SendFeedBack(connection, tableInfo, tempTableName, numOfRecordsSynced);

                statusLine.UpdateParameter(duplicatedRecords > 0 || notFound > 0 || skipped > 0
                                            ? ConsoleStatus.Warning
                                            : ConsoleStatus.Success);

                return numOfRecordsSynced;
            }
            finally
            {
                await DataHelpers.ExecuteNonQueryAsync(connection, $"ENABLE TRIGGER ALL ON [{tableName}]");
            }
        }

        /// <summary>
        /// The first page creates the staging table from its own column types. Without column
        /// mappings SqlBulkCopy matches columns by position, so the page fills the leading columns
        /// and StrongSyncGuid, added last, stays NULL until GotSyncTable fills it.
        /// </summary>
        private void SaveCentralDataTable(SqlConnection connection, string tempTable, DataTable dataTable)
        {
            if (!IsTableExists(connection, tempTable))
            {
                string query = BuildCreateTableQuery(tempTable, dataTable);
                DataHelpers.ExecuteScalar(connection, query);
            }

            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
            {
                bulkCopy.DestinationTableName = tempTable;
                bulkCopy.WriteToServer(dataTable);
                bulkCopy.Close();
            }
        }

        /// <summary>
        /// The count covers every schema, so the result is 1 only when exactly one table has this
        /// name; a null result also counts as not existing.
        /// </summary>
        private bool IsTableExists(SqlConnection connection, string tableName)
        {
            return DataHelpers.ExecuteScalar(connection,
                                             new SqlCommand("SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName")
                                             { Parameters = { new SqlParameter("@tableName", tableName) } })?.Equals(1) ?? false;
        }

        private bool HasRecordsInTable(SqlConnection connection, string tableName)
        {
            // TOP 1 1 returns 1 when a row exists and no value on an empty table, which gives
            // false.
            return DataHelpers.ExecuteScalar(connection, $"SELECT TOP 1 1 FROM {tableName}")?.Equals(1) ?? false;
        }

        /// <summary>
        /// Reads column names from sys.columns on its own connection. A name that OBJECT_ID cannot
        /// resolve yields no rows and an empty list.
        /// </summary>
        public List<string> GetColumnsInTable(string tableName)
        {
            List<string> columnNames = new List<string>();

            using (SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
            {
                connection.Open();
                using (SqlCommand command =
                   new SqlCommand("SELECT name AS COLUMN_NAME FROM sys.columns WHERE object_id = OBJECT_ID(@tableName)", connection))
                {
                    command.Parameters.Add(new SqlParameter("@tableName", tableName));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Add the column name to the list
                        while (reader.Read())
                        {
                            string columnName = reader["COLUMN_NAME"].ToString();
                            columnNames.Add(columnName);
                        }

                        return columnNames;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each DataTable column through SqlValueHelper: string-like columns become
        /// NVARCHAR(MAX), and others take the enum name in upper case, so Int becomes INT.
        /// StrongSyncGuid is appended last, which the positional bulk copy depends on.
        /// </summary>
        private string BuildCreateTableQuery(string tableName, DataTable dataTable)
        {
            var columns = new List<string>();
            foreach (DataColumn col in dataTable.Columns)
            {
                SqlDbType sqlDataType = SqlValueHelper.GetSqlDbType(col.DataType);
                string column = sqlDataType == SqlDbType.NVarChar ? $"[{col.ColumnName}] NVARCHAR(MAX)" : $"[{col.ColumnName}] {sqlDataType.ToString().ToUpper()}";
                columns.Add(column);
            }
            columns.Add("[StrongSyncGuid] UNIQUEIDENTIFIER");
            return $"CREATE TABLE {tableName} ({string.Join(",", columns)})";
        }

        /// <summary>
        /// Finishes only when CentralHelper reports it is free and every table's status line is
        /// reported; the timer is stopped first, so Finish runs once per start of the timer.
        /// </summary>
        private void CheckCompleteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (CentralHelper.IsFree())
            {
                if (tablesStatusLines.Values.All(tsl => tsl.IsReported))
                {
                    checkCompleteTimer.Stop();
                    Finish();
                }
            }
        }

        /// <summary>
        /// Checking Enabled keeps repeated calls from several tables from restarting an already
        /// running timer.
        /// </summary>
        private void CheckComplete()
        {
            if (!checkCompleteTimer.Enabled)
            {
                checkCompleteTimer.Start();
            }
        }

        private string GetUpdateQuery(TableInfo table, int storeId)
        {
            if (!string.IsNullOrWhiteSpace(table.JoinQuery))
            {
                return GetSpecialUpdateQuery(table, storeId);
            }

            int columnIndex = 0;
            List<string> columns = new List<string>();
            foreach (string compareColumn in table.CompareColumns)
            {
                columns.Add($"[{compareColumn}] = N'@column{columnIndex}'");
                columnIndex++;
            }
            return $"UPDATE [dbo].[{table.TableName}] SET [SyncGuid]=N'@column{columnIndex}' WHERE {string.Join(" AND ", columns)}; {Environment.NewLine}";
        }

        private string GetSpecialUpdateQuery(TableInfo table, int storeId)
        {
            return table.JoinQuery.Replace("@storeId", storeId.ToString());
        }

        /// <summary>
        /// For AR_AccountLink every "AutoID" in its GetQuery is replaced with "ID" as plain text;
        /// other tables use GetQuery unchanged.
        /// </summary>
        private string GetSpecialTableQuery(TableInfo table)
        {
            if (table.TableName.ToLower() == "ar_accountlink")
            {
                return table.GetQuery.Replace("AutoID", "ID");
            }

            return table.GetQuery;
        }

        private string GetCreateTableQuery(string sqlTableName,
                                           DataTable dataTable)
        {
            List<string> columns = new List<string>();
            foreach (DataColumn col in dataTable.Columns)
            {
                SqlDbType sqlDataType = SqlValueHelper.GetSqlDbType(col.DataType);
                if (sqlDataType == SqlDbType.NVarChar)
                {
                    columns.Add($"[{col.ColumnName}] NVARCHAR(MAX)");
                }
                else
                {
                    columns.Add($"[{col.ColumnName}] {sqlDataType.ToString().ToUpper()}");
                }
            }
            columns.Add("[StrongSyncGuid] UNIQUEIDENTIFIER");
            columns.Add("[Updated] BIT DEFAULT 0");
            return $"CREATE TABLE {sqlTableName} ({string.Join(",", columns)})";
        }

        /// <summary>
        /// Each GUID shared by two or more local rows is logged once, however many rows share it.
        /// </summary>
        private async Task<int> LogDuplicatesSyncGuid(SqlConnection connection, string tableName)
        {
            List<Guid> duplicateGuids = await DataHelpers.QueryAsync<Guid>(connection,
                                                                           $"SELECT [SyncGuid] FROM [{tableName}] GROUP BY [SyncGuid] HAVING COUNT(1) > 1");

            foreach (Guid guid in duplicateGuids)
            {
                reportCreator.LogDuplicate(tableName, guid.ToString(), "");
            }

            return duplicateGuids.Count;
        }

        /// <summary>
        /// EXCEPT lists local GUIDs that no staged StrongSyncGuid matches, meaning this store has
        /// rows the server did not return. The staging table must still exist here, which holds
        /// because it is dropped only later by the feedback flow.
        /// </summary>
        private async Task<int> LogNotFoundInServer(SqlConnection connection, string tableName)
        {
            List<Guid> guids = await DataHelpers.QueryAsync<Guid>(connection,
                                                                  $" SELECT [SyncGuid] FROM [{tableName}]\r\n                            EXCEPT\r\n                        SELECT [StrongSyncGuid] FROM [tempInitSync{tableName}]");

            foreach (Guid guid in guids)
            {
                reportCreator.LogNotFoundInServer(tableName, guid.ToString(), "");
            }

            return guids.Count;
        }

        /// <summary>
        /// Feedback goes only to tables with a feedback query or listed in GlobalCatalogHelpers.
        /// Those tables are finished by GotSendFeedBack; all others drop the staging table and
        /// finish right here.
        /// </summary>
        private void SendFeedBack(SqlConnection connection, TableInfo tableInfo, string tempTableName, int numOfRecordsSynced)
        {
            TableStatusLine statusLine = tablesStatusLines[tableInfo.TableName];

            if (!string.IsNullOrWhiteSpace(tableInfo.FeedBackGetQuery)
                || !string.IsNullOrWhiteSpace(tableInfo.FeedBackUpdateQuery)
                || GlobalCatalogHelpers.Contains(tableInfo.TableName))
            {
                statusLine.UpdateParameter(1, "Waiting for sending feedback.");

                int total = (int)DataHelpers.ExecuteScalar(connection, new SqlCommand($"SELECT COUNT(*) FROM {tempTableName}") { CommandTimeout = 0 });

                string feedbackQuery = !string.IsNullOrWhiteSpace(tableInfo.FeedBackGetQuery)
                                        ? tableInfo.FeedBackGetQuery
                                        : $"SELECT DISTINCT [SyncGuid] FROM {tempTableName} WITH (NOLOCK) ORDER BY [SyncGuid] OFFSET @from ROWS FETCH NEXT @pageSize ROWS ONLY";


                // 12,000 staged rows give requests from 0, 5000 and 10,000, with TotalPage 3.
                int from = 0;
                while (from < total)
                {
                    // The copy is needed because from lives outside the loop; the callbacks run
                    // later and would otherwise all see its final value.
                    int pageFrom = from;
                    SendFeedbackRequest request = new SendFeedbackRequest
                    {
                        Version = Version,
                        StoreID = StoreID,
                        From = pageFrom,
                        FeedbackQuery = feedbackQuery,
                        LocalTempDatatable = tempTableName,
                        TotalPage = (int)Math.Ceiling(total / (double)pageSize),
                        TableName = tableInfo.TableName
                    };

                    CentralApiRequest centralFeedbackRequest = new CentralApiRequest("Extension/InitialSync/SendFeedBack",
                                                                                 request,
                                                                                 responseText =>
                                                                                 {
                                                                                     // The page is last when no more than a page of rows
                                                                                     // remains after its start: for 12,000 rows the page
                                                                                     // from 10,000 leaves 2,000, so it is last.
                                                                                     GotSendFeedBack(request.TableName,
                                                                                                     numOfRecordsSynced,
                                                                                                     (total - pageFrom <= pageSize));
                                                                                 },
                                                                                  centralRequest =>
                                                                                  {
                                                                                      StartSendFeedBack(request.TableName,
                                                                                                      pageFrom + pageSize,
                                                                                                      total);
                                                                                  });

                    // Feedback requests go through the priority queue.
                    CentralHelper.EnqueuePriority(centralFeedbackRequest,
                                      centralApiRequest =>
                                      {
                                          SendFeedbackRequest sendFeedbackRequest = JsonConvert.DeserializeObject<SendFeedbackRequest>(centralApiRequest.Content);
                                          using (SqlConnection sqlConnection = RHSqlConnectionHelper.CreateSqlConnection(DbConnectionString))
                                          {
                                              sqlConnection.Open();
                                              using (SqlCommand command = sqlConnection.CreateCommand())
                                              {
                                                  command.CommandText = sendFeedbackRequest.FeedbackQuery;
                                                  command.Parameters.Add(new SqlParameter("from", sendFeedbackRequest.From));
                                                  command.Parameters.Add(new SqlParameter("pageSize", pageSize));
                                                  using (SqlDataReader reader = command.ExecuteReader())
                                                  {
                                                      using (DataTable dataTable = new DataTable())
                                                      {
                                                          dataTable.Load(reader);

                                                          // Counted under the staging table's name, so this
                                                          // count never meets the server-page count kept under
                                                          // the plain table name.
                                                          if (!receivedPages.ContainsKey(sendFeedbackRequest.LocalTempDatatable))
                                                          {
                                                              receivedPages.TryAdd(sendFeedbackRequest.LocalTempDatatable, 1);
                                                          }
                                                          else
                                                          {
                                                              receivedPages[sendFeedbackRequest.LocalTempDatatable] = receivedPages[sendFeedbackRequest.LocalTempDatatable] + 1;
                                                          }

                                                          // The page that brings the count to TotalPage drops
                                                          // the staging table after its rows are read. Any
                                                          // later read of that table would fail, so feedback
                                                          // for a table must not be read again.
                                                          if (receivedPages[sendFeedbackRequest.LocalTempDatatable] >= sendFeedbackRequest.TotalPage)
                                                          {
                                                              DataHelpers.ExecuteScalar(DbConnectionString, $"DROP TABLE {sendFeedbackRequest.LocalTempDatatable}");

                                                              receivedPages.Remove(sendFeedbackRequest.LocalTempDatatable, out int value);
                                                          }

                                                          return dataTable;
                                                      }
                                                  }
                                              }
                                          }
                                      });

                    from += pageSize;
                }
            }
            else
            {
                // No feedback is needed, so the staging table is no longer used and the table is
                // finished at once.
                DataHelpers.ExecuteScalar(DbConnectionString, $"DROP TABLE {tempTableName}");
                statusLine.IsFinished = true;
                CheckComplete();
            }
        }

        /// <summary>
        /// Writes to the second slot of the status line; sentRows is the end of the page being
        /// sent, not a count of rows confirmed.
        /// </summary>
        private void StartSendFeedBack(string table,
                                       int sentRows,
                                       int total)
        {
            tablesStatusLines[table]
                .UpdateParameter(1,
                                 $"Sending feedback. {sentRows} / {total} entries.");
        }

        /// <summary>
        /// Every feedback response starts the completion timer, but only the last page marks the
        /// table finished and clears the feedback slot.
        /// </summary>
        private void GotSendFeedBack(string table,
                                     int numOfRecordsSynced,
                                     bool isLastPage)
        {
            CheckComplete();

            if (isLastPage)
            {
                TableStatusLine statusLine = tablesStatusLines[table];
                statusLine.UpdateParameter(0, $"{numOfRecordsSynced} updated.");
                statusLine.UpdateParameter(1, string.Empty);
                statusLine.IsFinished = true;
            }
        }

        /// <summary>
        /// Moves AR_AccountLink, in any letter case, to the end of the already sorted list, so its
        /// requests are queued after every other table's. The list is changed in place and
        /// returned.
        /// </summary>
        private List<TablePage> GetSyncedTablesForSpecialCases(List<TablePage> syncedTables)
        {
            TablePage table = syncedTables
                .FirstOrDefault(t => t.TableName.Equals("AR_AccountLink", StringComparison.OrdinalIgnoreCase));

            if (table != null)
            {
                syncedTables.Remove(table);
                syncedTables.Add(table);
            }

            return syncedTables;
        }
    }
}
