/*
 * Prepares a SQL Server database for central synchronization while the busy indicator runs,
 * collecting a text log that the completion callback shows in a message box. PrepareDatabase first
 * checks that the Configuration table does not hold StoreID 0. It then uses one open connection to
 * create views, a GenerateSyncGuid function, extension tables and worksheet changes through
 * RunSql. Next it gives each known table a SyncGuid column that defaults to that function,
 * rebuilds its SyncGuid index and fills null values. AppendNewLine, AppendLog and AppendError all
 * write into the same StringBuilder.
 */
using MELDADEX.Central.Communication.Context;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.UI.Controls;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Action = System.Action;
using MessageBox = System.Windows.MessageBox;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class PrepareDatabaseHelper
    {
        /// <summary>
        /// Command timeout in seconds for the preparation statements: 45 * 60 = 2700 seconds, which
        /// is 45 minutes. It applies to RunSql and to the table listing, but not to the store check
        /// command.
        /// </summary>
        public static readonly int PREPAREDB_TIMEOUT = 45 * 60;
        /// <summary>
        /// isClientApp picks the table list that gets SyncGuid handling: true uses the store list
        /// and false uses the server list. Errors raised while preparing are caught and written
        /// into the log instead of being thrown to the caller.
        /// </summary>
        public static void PrepareDatabase(string connectionString, bool isClientApp = false)
        {
            // If the busy indicator is already busy, the call returns without doing anything, so
            // no second preparation starts while it is held.
            if (BusyIndicator.Instance.IsBusy)
            {
                return;
            }

            // Shared by the work delegate and the completion delegate. Every step appends here,
            // and the completion delegate shows the whole text.
            StringBuilder dbLog = new StringBuilder();

            BusyIndicator.StartAsync(doAction: () =>
            {
                //start:
                AppendNewLine(dbLog, "Preparing database");
                try
                {
                    AppendNewLine(dbLog, "    Checking configuration...");
                    string configResult = "";
                    // Runs the store check synchronously through the current dispatcher, so
                    // configResult is assigned before the checks below read it.
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background,
                        new Action(() =>
                            {
                                using SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection
                                        (connectionString);
                                using SqlCommand command = RHSqlConnectionHelper.CreateCommand(connection);
                                // Returns one row, 'INVALID STORE ID', only when the first
                                // Configuration row has StoreID 0. Any other value, or an empty
                                // table (NULL compared with 0 is not true), returns no rows and
                                // leaves configResult empty. A missing Configuration table raises
                                // an error that the outer catch reports.
                                command.CommandText = @"IF( (SELECT TOP(1) [StoreID] FROM [dbo].[Configuration])=0)
BEGIN
SELECT 'INVALID STORE ID';
RETURN ;
END";
                                connection.Open();
                                using (SqlDataReader rdr = command.ExecuteReader())
                                {
                                    // At most one row comes back, and its text becomes the result.
                                    while (rdr.Read())
                                    {
                                        configResult = rdr[0].ToString();
                                    }
                                }
                                connection.Close();
                            }));
                   
                    // A non-empty result means StoreID 0: the log records the invalid store and
                    // the database is left unchanged.
                    if (!string.IsNullOrWhiteSpace(configResult))
                    {
                        AppendLog(dbLog, " => Done");
                        AppendNewLine(dbLog, "=====================", showInUI: false);
                        AppendNewLine(dbLog, "INVALID STORE ID");
                        AppendNewLine(dbLog, "==> Operation canceled", showInUI: false);
                        AppendNewLine(dbLog, "=====================", showInUI: false);
                    }
                    // An empty result means the store check passed. From here on, exceptions are
                    // caught by the inner handler and logged with AppendError, so they never reach
                    // the outer catch.
                    if (string.IsNullOrWhiteSpace(configResult))
                    {
                        try
                        {
                            using SqlConnection connection = RHSqlConnectionHelper.CreateSqlConnection
                                (connectionString);
                            // This one connection stays open for all the steps below. The order
                            // matters: the function reads the view, and the column defaults call
                            // the function.
                            connection.Open();
                           
                            AppendNewLine(dbLog, "    Creating Views...");
                            RunSql(SQLScripts.CentralHolderClient, connection);
                            RunSql(SQLScripts.CentralHolderClient, connection);
                            // Each script is sent as a single command through ExecuteNonQuery, so
                            // its text has to be valid as one batch.
                            RunSql(SQLScripts.CentralFailedDataPackage, connection);
                            AppendLog(dbLog, " => Done");
                            AppendNewLine(dbLog, "    Adding Central tables...");
                            // GenerateSyncGuid reads newid() through this view because SQL Server
                            // does not allow NEWID() directly inside a user-defined function. The
                            // OBJECT_ID check skips creation when the view already exists.
                            // sp_executesql is needed because CREATE VIEW must start its own
                            // batch.
                            RunSql(@"IF OBJECT_ID('dbo.GetSyncGuidView') IS NULL
    EXEC sp_executesql N'CREATE VIEW [dbo].[GetSyncGuidView] WITH SCHEMABINDING as select newid() as new_id';", connection);

                            AppendLog(dbLog, " => Done");

                            AppendNewLine(dbLog, "    Creating Functions...");
                            // GenerateSyncGuid replaces the first three characters of a new guid
                            // with the low 12 bits of StoreID, written as three hex digits.
                            // Example: StoreID 26 gives 26 & 4095 = 26, formatted as '01A'.
                            // StoreID 5000 gives 5000 & 4095 = 904, formatted as '388'. SUBSTRING
                            // from position 4 keeps the remaining 33 characters of the
                            // 36-character guid text, so the result is again 36 characters.
                            RunSql(@"IF OBJECT_ID('dbo.GenerateSyncGuid') IS NULL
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
            END';", connection);
                            AppendLog(dbLog, " => Done");
                            AppendNewLine(dbLog, "    Adding ItemExt table...");

                            // ItemExt and SalesRepExt appear in both table lists, so if they exist
                            // by the time of the SyncGuid pass below, they are handled there too.
                            RunSql(SQLScripts.ItemExt, connection);
                            AppendLog(dbLog, " => Done");
                            AppendNewLine(dbLog, "    Adding SalesRepExt table...");
                            RunSql(SQLScripts.SalesRepExt, connection);
                            AppendLog(dbLog, " => Done");

                            AppendNewLine(dbLog, "    Updating Worksheet table...");
                            RunSql(SQLScripts.WorksheetStoreJob, connection);
                            RunSql(SQLScripts.Worksheet321, connection);
                            RunSql(SQLScripts.Worksheet322, connection);

                            AppendLog(dbLog, " => Done");

                            AppendNewLine(dbLog, "    Updating existing columns default...");
                            using (SqlCommand command = connection.CreateCommand())
                            {
                                command.CommandTimeout = PREPAREDB_TIMEOUT;
                                // Lists only base tables in the dbo schema; views such as
                                // GetSyncGuidView are excluded by TABLE_TYPE.
                                command.CommandText = @"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_TYPE='BASE TABLE'
                        AND TABLE_SCHEMA = 'dbo'
                        ORDER BY TABLE_NAME";
                                // The names are collected and the reader is closed first, because
                                // the same connection cannot run the ALTER commands while a reader
                                // is open on it (unless multiple active result sets are enabled).
                                var tablesInDb = new List<string>();
                                using (SqlDataReader rdr = command.ExecuteReader())
                                {
                                   
                                    while (rdr.Read())
                                    {
                                        var row = rdr[0]?.ToString();
                                        if (!string.IsNullOrWhiteSpace(row))
                                        {
                                            tablesInDb.Add(row);
                                        }
                                    }
                                }

                                // Only tables that exist in the database and are also in the
                                // chosen list are processed; Intersect compares names
                                // case-sensitively and drops duplicates. Example: a database
                                // holding Item and Foo, with isClientApp false, processes only
                                // Item.
                                foreach (var tableName in tablesInDb.Intersect(isClientApp ? meldadexStoreTables : meldadexServerTables).ToList())
                                {
                                    try
                                    {
                                        // Covers a SyncGuid column that already exists without a
                                        // default, attaching GenerateSyncGuid as its default. The
                                        // table name replaces {0} through string.Format.
                                        string sp = @"
        IF EXISTS(SELECT 1 FROM information_schema.columns WHERE  Table_Schema='dbo' AND Table_Name = '{0}' AND Column_Name = 'SyncGuid' AND Column_Default IS NULL)
            BEGIN
                ALTER TABLE [{0}] ADD DEFAULT (dbo.[GenerateSyncGuid]()) FOR [SyncGuid];
            END";
                                        RunSql(string.Format(sp, tableName), connection);
                                        // Adds the column when it is missing, which COL_LENGTH
                                        // signals with NULL. Because the new column is NOT NULL
                                        // with a default, SQL Server fills existing rows with
                                        // generated values.
                                        sp = @"
        IF COL_LENGTH('{0}', 'SyncGuid') IS NULL BEGIN ALTER TABLE [{0}] ADD SyncGuid UNIQUEIDENTIFIER DEFAULT(dbo.[GenerateSyncGuid]()) NOT NULL END;";
                                        RunSql(string.Format(sp, tableName), connection);
                                        // CentralHolderClient appears only in the store list, so
                                        // this branch runs only when isClientApp is true. Both the
                                        // idx_ and the IDX_SyncGUID_Add names are dropped before
                                        // the index is built again, and the new index also
                                        // includes NotifiedServer and ParentJobs.
                                        if (tableName.ToUpper() == "CENTRALHOLDERCLIENT")
                                        {
                                            sp = @"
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
                                            RunSql(sp, connection);
                                        }
                                        else
                                        {
                                            // Every other table gets idx_<table>_SyncGuid, which
                                            // is dropped if present and created again, so each run
                                            // rebuilds it; for Item the name is idx_Item_SyncGuid.
                                            sp = @"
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
                                            RunSql(string.Format(sp, tableName), connection);
                                        }
                                        // Backfills rows whose SyncGuid is still NULL, such as
                                        // rows that were already present when a nullable column
                                        // only now got its default.
                                        RunSql(string.Format("UPDATE [{0}] SET [SyncGuid] = dbo.GenerateSyncGuid() WHERE SyncGuid IS NULL", tableName), connection);

                                    }
                                    catch
                                    {
                                        // Rethrowing ends the loop at the first failing table.
                                        // Tables after it are not processed, and the inner handler
                                        // logs the message.
                                        throw;
                                    }

                                }
                                 
                            }
                            AppendLog(dbLog, " => Done");
                        }
                        catch (Exception ex)
                        {
                            // AppendError closes the open step line and writes the error block to
                            // the log only, not to the busy indicator.
                            AppendError(dbLog, ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the store check fails, for example when the Configuration table
                    // does not exist; in that case the preparation steps never run.
                    AppendLog(dbLog, " => Done");
                    AppendNewLine(dbLog, "=====================", showInUI: false);
                    // This one message text gets a schema-specific wording; any other message is
                    // logged as it is.
                    if (ex.Message == "Invalid object name 'dbo.Configuration'")
                    {
                        AppendNewLine(dbLog, "Database configuration error: Invalid database schema.", showInUI: false);
                    }
                    else
                    {
                        AppendNewLine(dbLog, "Database configuration error: " + ex.Message, showInUI: false);
                    }
                    AppendNewLine(dbLog, "==> Operation canceled", showInUI: false);
                    AppendNewLine(dbLog, "=====================", showInUI: false);
                    return;
                }
            }, doAfter: () =>
            {
                // Shows the whole accumulated log in a message box titled with the PrepareDatabase
                // resource string.
                AppendNewLine(dbLog, $"Done");
                AppendNewLine(dbLog, "=====================");
                AppendNewLine(dbLog, "Operation completed with no errors");
                MessageBox.Show(dbLog.ToString(), Strings.PrepareDatabase);
                return;
            }, title: $"Preparing database");

        }

        /// <summary>
        /// Appends to the current line without a break, so ' =&gt; Done' lands after the step text,
        /// as in '    Creating Views... =&gt; Done'.
        /// </summary>
        private static void AppendLog(StringBuilder dbLog, string message)
        {
            dbLog.Append(message);
        }

        /// <summary>
        /// Finishes the open step line, then adds the separator, error and cancel lines to the log
        /// only.
        /// </summary>
        private static void AppendError(StringBuilder dbLog, string errorMessage)
        {
            AppendLog(dbLog, " => Done");
            AppendNewLine(dbLog, "=====================", showInUI: false);
            AppendNewLine(dbLog, $"Database error: {errorMessage}", showInUI: false);
            AppendNewLine(dbLog, $"==> Operation canceled", showInUI: false);
            AppendNewLine(dbLog, "=====================", showInUI: false);
        }

        /// <summary>
        /// Starts a new line before the message, which leaves the first line of the log empty. With
        /// showInUI true the message also goes to the busy indicator as progress text; separators
        /// and error lines pass false and stay only in the log.
        /// </summary>
        private static void AppendNewLine(StringBuilder dbLog, string message, bool showInUI = true)
        {
            dbLog.AppendLine();
            dbLog.Append(message);
            if (showInUI)
            {
                BusyIndicator.UpdateProcessMessage(message);
            }
        }

        /// <summary>
        /// Runs one command on the caller's open connection with the PREPAREDB_TIMEOUT limit. Any
        /// SQL error propagates to the caller's handler.
        /// </summary>
        private static void RunSql(string qry, SqlConnection connection)
        {
            using SqlCommand command = RHSqlConnectionHelper.CreateCommand(connection);
            command.CommandTimeout = PREPAREDB_TIMEOUT;
            command.CommandText = qry;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Tables handled when isClientApp is false; only names also found in the database are
        /// processed.
        /// </summary>
        private static readonly List<string> meldadexServerTables = new List<string>() { "Accounting", "AccountingBatchExport", "AccountingTerms", "AccountReceivable", "AccountReceivableHistory", "AccountType", "Alias", "AR_Account", "AR_AccountGroup", "AR_AccountLink", "AR_AccountManager", "AR_AuditEntry", "AR_FinanceCharge", "AR_LedgerEntry", "AR_LedgerEntryDetail", "AR_PaymentMethod", "AR_PaymentProfile", "AR_PaymentTerms", "AR_ReasonCode", "AR_Statement", "AR_StatementType", "AR_Transaction", "ARHistoryMirror", "Batch", "CalendarEvent", "Cashier", "Category", "CentralFailedDataPackage", "CentralHolderUpstream", "CentralRequestsHolderClient", "Check", "Configuration", "ConfigurationExt", "Coupon", "Currency", "CustomButtons", "CustomCaption", "Customer", "CustomerAlias", "CustomerExt", "DailySales", "Department", "DependentsHolder", "Dimension", "DimensionAttribute", "DropPayout", "Exchange", "GlobalCatalog", "GlobalRequestlog", "HQConfiguration", "HQMessage", "HQUser", "HQVersionHistory", "HQVersionMatrix", "Import", "ImportEntry", "InventoryOffline", "InventoryTransferLog", "Item", "ItemClass", "ItemClassComponent", "ItemCustomProperty", "ItemDynamic", "ItemExt", "ItemMessage", "ItemTax", "ItemValueLog", "Journal", "Kit", "LimitEntry", "Macro", "MacroEvent", "MatrixAttributeDisplayOrder", "Message", "NetDisplayChannel", "NetDisplayURL", "NonTenderTransaction", "OldJournal", "Order", "OrderEntry", "OrderHistory", "Payment", "POA_Charge", "POA_Item", "POA_Number", "POA_PayTerm", "POA_Purchaser", "POA_ShipVia", "POA_Supplier", "POA_UOM", "POC_ItemPrice", "POC_SupplierDiscount", "POD_Invoice", "POD_InvoiceEntry", "POD_InvoiceEntryCharge", "POD_InvoiceTax", "POD_Order", "POD_OrderAllocation", "POD_OrderEntry", "POD_OrderEntryAllocation", "POD_OrderUpdateHistory", "POD_Receipt", "POD_ReceiptEntry", "POD_SerialNumber", "POE_Accounting", "POE_Invoice", "POE_InvoiceDetail", "POE_InvoiceTax", "POH_ReqBatch", "POH_ReqWksh", "PoleDisplayMessage", "POP_Mask", "PriceRounding", "PurchaseOrder", "PurchaseOrderEntry", "PurchaseOrderEntryDetail", "QuantityDiscount", "QuoteTenderEntry", "ReasonCode", "Receipt", "Register", "Report", "RHL_Accelerator", "RHL_AcceleratorEntry", "RHL_CollectionSchedule", "RHL_CollectionScheduleEntry", "RHL_CustomerGroup", "RHL_CustomerGroupEntry", "RHL_IncentiveGroup", "RHL_IncentiveGroupEntry", "RHL_Loyalty", "RHL_LoyaltyBatch", "RHL_LoyaltyEntry", "RHL_LoyaltyReports", "RHL_PointsHistory", "RHL_PointsHistoryEntry", "RHL_PointsTotal", "RHL_RedemptionSchedule", "RHL_RedemptionScheduleEntry", "MELDADEX_ApplicationRole", "MELDADEX_CentralLoginRole", "MELDADEX_ICW_Config", "MELDADEX_ICW_DimDetail", "MELDADEX_ICW_Dimension", "MELDADEX_ICW_Item", "MELDADEX_ICW_ItemClass", "MELDADEX_ICW_Profile", "MELDADEX_ICW_UserField", "MELDADEX_LicenseHolder", "MELDADEX_LicenseHolderStores", "MELDADEX_LoginData", "MELDADEX_LoginRole", "MELDADEX_OrderSetting", "MELDADEX_StoreGroup", "MELDADEX_StoreGroupStoreList", "MELDADEX_SUBSCRIPTION", "MELDADEX_VERSIONHISTORY", "MELDADEX_WAM_TareConfig", "RR_AppData", "RR_AppKey", "RR_LoginData", "RR_NumberSeries", "SalesRep", "SalesRepExt", "Schedule", "ScheduleSegment", "Security", "Serial", "Shipping", "ShippingCarrier", "ShippingService", "ShippingWebPair", "ShipTo", "SignatureCapture", "Store", "Substitute", "Supplier", "SupplierList", "sysdiagrams", "TableSync", "Taskpad", "TaskpadButtons", "TaskpadLayout", "Tax", "TaxEntry", "TaxTotals", "Tender", "TenderDenominations", "TenderEntry", "TenderTotals", "TimeCard", "TimeClock", "TouchScreenKeyboard", "TouchScreenKeyboardEntry", "Transaction", "TransactionEntry", "TransactionHold", "TransactionHoldEntry", "UploadedFile", "UserTopic", "VersionHistory", "VisaNetAuthorization", "VisaNetBatch", "Voucher", "VoucherEntry", "VoucherFormatNumber", "VoucherOnline", "Worksheet", "Worksheet_DelGlobalCustomers", "Worksheet_GlobalAccountAdjustment", "Worksheet_InventoryTransfer", "Worksheet_ItemBlockSales", "Worksheet_ItemCost", "Worksheet_ItemDiscount", "Worksheet_ItemPrice", "Worksheet_ItemPriceLevel", "Worksheet_ItemPriceLimit", "Worksheet_ItemQuantity", "Worksheet_ItemRestock", "Worksheet_ItemTax", "Worksheet_ItemUpdate", "Worksheet_POLaterDisburse", "Worksheet_PurchaseOrder", "Worksheet_SalePrices", "Worksheet_SQL", "Worksheet_SupplierList", "Worksheet_SupplierUpdate", "WorksheetHeader_MasterPO", "WorksheetHeader_PurchaseOrder", "WorksheetHistory", "WorksheetStore", "WorksheetStoreJob", "WorksheetUpdateItemPrices" };

        /// <summary>
        /// Tables handled when isClientApp is true. Of the two lists, only this one contains
        /// CentralHolderClient.
        /// </summary>
        private static readonly List<string> meldadexStoreTables = new List<string>() { "Accounting", "AccountingAccounts", "AccountingTerms", "AccountReceivable", "AccountReceivableHistory", "AccountType", "Alias", "AR_Account", "AR_AccountGroup", "AR_AccountLink", "AR_AccountManager", "AR_AuditEntry", "AR_FinanceCharge", "AR_LedgerEntry", "AR_LedgerEntryDetail", "AR_PaymentMethod", "AR_PaymentProfile", "AR_PaymentTerms", "AR_ReasonCode", "AR_Statement", "AR_StatementType", "AR_Transaction", "ARHistoryMirror", "Batch", "CalendarEvent", "Cashier", "CashierExt", "Category", "CentralFailedDataPackage", "CentralHolderClient", "Check", "Configuration", "ConfigurationExt", "Coupon", "Currency", "CustomButtons", "CustomCaption", "Customer", "CustomerAlias", "CustomerExt", "CustomerPolicy", "DailySales", "DatabaseMetaData", "Department", "DependentsHolder", "Dimension", "DimensionAttribute", "DropPayout", "dtproperties", "DynamicsOnlineAuthorizations", "Exchange", "GlobalRequestlog", "HQMessage", "ICW_Config", "ICW_DimDetail", "ICW_Dimension", "ICW_Item", "ICW_ItemClass", "ICW_Profile", "ICW_UserField", "Import", "ImportEntry", "InventoryOffline", "InventoryTransferLog", "Item", "ItemClass", "ItemClassComponent", "ItemCustomProperty", "ItemExt", "ItemMessage", "ItemTax", "ItemValueLog", "Journal", "JournalExt", "Kit", "Layout", "LimitEntry", "Macro", "MacroEvent", "MatrixAttributeDisplayOrder", "Message", "NetDisplayChannel", "NetDisplayURL", "NonTenderTransaction", "OldJournal", "Order", "OrderEntry", "OrderEntryExt", "OrderHistory", "Panel", "PasswordHistory", "Payment", "PhysicalInventory", "PhysicalInventoryEntry", "POA_Charge", "POA_Item", "POA_Number", "POA_PayTerm", "POA_Purchaser", "POA_ShipVia", "POA_Supplier", "POA_Text", "POA_UOM", "POC_ItemPrice", "POC_SupplierDiscount", "POD_Invoice", "POD_InvoiceEntry", "POD_InvoiceEntryCharge", "POD_InvoiceTax", "POD_LotNumber", "POD_Order", "POD_OrderAllocation", "POD_OrderEntry", "POD_OrderEntryAllocation", "POD_OrderEntryExt", "POD_OrderExt", "POD_OrderUpdateHistory", "POD_Receipt", "POD_ReceiptEntry", "POD_SerialNumber", "POD_SerialNumberExt", "POE_Accounting", "POE_Invoice", "POE_InvoiceDetail", "POE_InvoiceTax", "POH_ReqBatch", "POH_ReqWksh", "PoleDisplayMessage", "POP_AdvItemUpdateLayout", "POP_CustomQuery", "POP_CustomQueryID", "POP_FilterDetails", "POP_LotDownload", "POP_LotUpload", "POP_Mask", "POP_SerialDownload", "POP_SerialUpload", "PriceRounding", "PurchaseOrder", "PurchaseOrderEntry", "PurchaseOrderEntryDetail", "QuantityDiscount", "QuoteTenderEntry", "ReasonCode", "Receipt", "Register", "RegisterExt", "Report", "RHL_Accelerator", "RHL_AcceleratorEntry", "RHL_CollectionSchedule", "RHL_CollectionScheduleEntry", "RHL_CustomerGroup", "RHL_CustomerGroupEntry", "RHL_IncentiveGroup", "RHL_IncentiveGroupEntry", "RHL_Loyalty", "RHL_LoyaltyBatch", "RHL_LoyaltyEntry", "RHL_LoyaltyReports", "RHL_PointsHistory", "RHL_PointsHistoryEntry", "RHL_PointsTotal", "RHL_RedemptionSchedule", "RHL_RedemptionScheduleEntry", "MELDADEX_ApplicationRole", "MELDADEX_Layout", "MELDADEX_LicenseHolder", "MELDADEX_LoginRole", "MELDADEX_Panel", "MELDADEX_POSProfile", "MELDADEX_SUBSCRIPTION", "MELDADEX_SubscriptionTerminal", "MELDADEX_WAM_PresetTare", "MELDADEX_WAM_PresetTareDetails", "MELDADEX_WAM_TareConfig", "RR_AppData", "RR_AppKey", "RR_Application", "RR_AppRole", "RR_AppTerminal", "RR_LoginAlias", "RR_LoginData", "RR_LoginRole", "RR_NumberSeries", "RRPOP_LoginData", "SalesRep", "SalesRepExt", "Schedule", "ScheduleSegment", "Security", "Serial", "Shipping", "ShippingCarrier", "ShippingService", "ShippingWebPair", "ShipTo", "SignatureCapture", "Store", "Substitute", "Supplier", "SupplierList", "Taskpad", "TaskpadButtons", "TaskpadLayout", "Tax", "TaxEntry", "TaxTotals", "Tender", "TenderDenominations", "TenderEntry", "TenderTotals", "TimeCard", "TimeClock", "TouchScreenKeyboard", "TouchScreenKeyboardEntry", "Transaction", "TransactionEntry", "TransactionEntryExt", "TransactionHold", "TransactionHoldEntry", "TransactionHoldEntryExt", "UserTopic", "VersionHistory", "VisaNetAuthorization", "VisaNetBatch", "Voucher", "VoucherEntry", "VoucherFormatNumber"};

    }
}
