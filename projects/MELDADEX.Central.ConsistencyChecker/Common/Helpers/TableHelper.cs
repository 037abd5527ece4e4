/*
 * Holds one static catalogue that maps each table name to its TableInfo. The type initializer
 * builds it once, and every caller shares it. Each key equals the name passed to its TableInfo, so
 * a lookup by key and a read of TableName give the same string. Lookups use the default string
 * comparer and are case-sensitive: "Transaction" is found and "transaction" is not. Entries differ
 * in three ways: which constructor overload they use, the level they pass, and an object
 * initializer that replaces the default "Time" time column.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Helpers;

/// <summary>
/// Static holder for the table catalogue. It has no instance state and no methods, so all of its
/// behaviour comes from how each entry is constructed. Two kinds of entry appear. Reference tables
/// such as Tax, Department or Store use the short overloads, so they are compared on SyncGuid as
/// Guid with no store ID. Store-bound tables such as Transaction, Receipt or Shipping name an int
/// column and pass true for hasStoreID.
/// </summary>
public static class TableHelper
{
    /// <summary>
    /// The collection initializer calls Add for each entry, so a repeated key would throw when the
    /// type is initialized. Worked traces: "SalesRep" uses the four-argument overload, so it gets
    /// level 0, column Number, type int, store ID true and time column Time. "TransactionEntry"
    /// passes level 8, the highest here, and column ID; its initializer sets TimeColumn to
    /// TransactionTime after the constructor has run. "AR_LedgerEntry" passes only level 6, so it
    /// keeps SyncGuid and Guid but takes PostingDate as its time column. Levels in this catalogue
    /// run from 0 to 8.
    /// </summary>
    public static Dictionary<string, TableInfo> TableInfos { get; } = new()
    {
        {"AR_Transaction", new TableInfo("AR_Transaction", 5, "DocumentID", typeof(int), true){TimeColumn = "PostedDate"}},
        {"AR_LedgerEntry", new TableInfo("AR_LedgerEntry", 6){TimeColumn = "PostingDate"}},
        {"AR_LedgerEntryDetail", new TableInfo("AR_LedgerEntryDetail", 7){TimeColumn = "PostingDate"}},
        {"Tax", new TableInfo("Tax") },
        {"ItemTax", new TableInfo("ItemTax", 1)},
        {"Supplier", new TableInfo("Supplier", 1)},
        {"Department", new TableInfo("Department")},
        {"Category", new TableInfo("Category", 1)},
        {"Cashier", new TableInfo("Cashier")},
        {"Tender", new TableInfo("Tender", 1)},
        {"SalesRep", new TableInfo("SalesRep", "Number", typeof(int), true)},
        {"ReasonCode", new TableInfo("ReasonCode")},
        {"QuantityDiscount", new TableInfo("QuantityDiscount")},
        {"ItemMessage", new TableInfo("ItemMessage")},
        {"Schedule", new TableInfo("Schedule")},
        {"ScheduleSegment", new TableInfo("ScheduleSegment")},
        {"Dimension", new TableInfo("Dimension")},
        {"DimensionAttribute", new TableInfo("DimensionAttribute")},
        {"Item", new TableInfo("Item", 7)},
        {"ItemExt", new TableInfo("ItemExt")},
        {"ItemClass", new TableInfo("ItemClass", 4)},
        {"ItemClassComponent", new TableInfo("ItemClassComponent", 2)},
        {"MatrixAttributeDisplayOrder", new TableInfo("MatrixAttributeDisplayOrder")},
        {"Serial", new TableInfo("Serial", 2, "ID", typeof(int), true)},
        {"Kit", new TableInfo("Kit")},
        {"Substitute", new TableInfo("Substitute", 2)},
        {"Alias", new TableInfo("Alias", 1)},
        {"SupplierList", new TableInfo("SupplierList", 2)},
        {"Customer", new TableInfo("Customer", 4)},
        {"Voucher", new TableInfo("Voucher", 2, "ID", typeof(int), true)},
        {"Batch", new TableInfo("Batch", "BatchNumber", typeof(int), true){TimeColumn = "OpeningTime"}},
        {"Currency", new TableInfo("Currency") },
        {"DropPayout", new TableInfo("DropPayout", 3, "ID" , typeof(int), true)},
        {"InventoryOffline", new TableInfo("InventoryOffline", "ID", typeof(int)  , true)},
        {"PurchaseOrder", new TableInfo("PurchaseOrder", 3, "ID", typeof(int), true){TimeColumn = "LastUpdated"}},
        {"PurchaseOrderEntry", new TableInfo("PurchaseOrderEntry", 3, "ID", typeof(int), true)},
        {"PurchaseOrderEntryDetail", new TableInfo("PurchaseOrderEntryDetail", 3, "ID", typeof(int), true)},
        {"Payment", new TableInfo("Payment", 3, "ID", typeof(int), true)},
        {"Receipt", new TableInfo("Receipt", "ID", typeof(int) , true)},
        {"Register", new TableInfo("Register", "ID", typeof(int), true)},
        {"Shipping", new TableInfo("Shipping", "ID", typeof(int), true)},
        {"ShippingCarrier", new TableInfo("ShippingCarrier")},
        {"ShippingService", new TableInfo("ShippingService")},
        {"ShippingWebPair", new TableInfo("ShippingWebPair")},
        {"ShipTo", new TableInfo("ShipTo", 1)},
        {"SignatureCapture", new TableInfo("SignatureCapture", "ID", typeof(int)  , true)},
        {"Store", new TableInfo("Store")},
        {"TimeClock", new TableInfo("TimeClock", 1, "ID", typeof(int), true){TimeColumn = "TimeIn"}},
        {"VoucherEntry", new TableInfo("VoucherEntry", 4, "ID", typeof(int), true)},
        {"LimitEntry", new TableInfo("LimitEntry")},
        {"TenderDenominations", new TableInfo("TenderDenominations")},
        {"Transaction", new TableInfo("Transaction", 4, "TransactionNumber", typeof(int), true)},
        {"TransactionEntry", new TableInfo("TransactionEntry", 8, "ID", typeof(int), true){TimeColumn = "TransactionTime"}},
        {"TransactionHold", new TableInfo("TransactionHold", "ID", typeof(int), true)},
        {"TransactionHoldEntry", new TableInfo("TransactionHoldEntry", "ID", typeof(int), true)},
        {"TenderEntry", new TableInfo("TenderEntry", 6, "ID", typeof(int), true)},
        {"TaxEntry", new TableInfo("TaxEntry", 3, "ID", typeof(int), true)},
        {"ItemValueLog", new TableInfo("ItemValueLog", "ID", typeof(int), true){TimeColumn = "LastUpdated"}},
        {"InventoryTransferLog", new TableInfo("InventoryTransferLog", "ID", typeof(int), true){TimeColumn = "DateTransferred"}},
        {"DailySales", new TableInfo("DailySales", 1, "ID", typeof(int), true){TimeColumn = "Date"}},
        {"TenderTotals", new TableInfo("TenderTotals", 2, "ID", typeof(int), true)},
        {"TimeCard", new TableInfo("TimeCard", 1, "ID", typeof(int), true){TimeColumn = "TimeIn"}},
        {"NonTenderTransaction", new TableInfo("NonTenderTransaction", 3, "ID", typeof(int), true)},
        {"TaxTotals", new TableInfo("TaxTotals", 2, "ID", typeof(int), true){TimeColumn = "Date"}},
        {"Order", new TableInfo("Order", 4, "ID", typeof(int), true)},
        {"OrderEntry", new TableInfo("OrderEntry", 7, "ID", typeof(int), true)},
        {"OrderHistory", new TableInfo("OrderHistory", 3, "ID", typeof(int), true){TimeColumn = "Date"}},
        {"POA_Charge", new TableInfo("POA_Charge")},
        {"POA_Item", new TableInfo("POA_Item") },
        {"POA_Supplier", new TableInfo("POA_Supplier")},
        {"POA_UOM", new TableInfo("POA_UOM")},
        {"POA_PayTerm", new TableInfo("POA_PayTerm")},
        {"POA_Purchaser", new TableInfo("POA_Purchaser")},
        {"POA_ShipVia", new TableInfo("POA_ShipVia")},
        {"Configuration", new TableInfo("Configuration") }
    };
}
