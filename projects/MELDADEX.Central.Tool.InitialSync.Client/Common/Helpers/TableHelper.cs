/*
 * The tables the initial sync matches, by name (case-sensitive), each with the columns that identify
 * a row the same way in the store database and in central's. Every table here must exist in the
 * store database, because the summary counts them all in one query.
 */
using System.Collections.Generic;
using MELDADEX.Central.Tool.InitialSync.Common.Models;

namespace MELDADEX.Central.Tool.InitialSync.Common.Helpers
{
    public static class TableHelper
    {
        public static Dictionary<string, TableInfo> TableInfos { get; } = Build(
            new TableInfo("Store", "StoreCode"),
            new TableInfo("Register", "StoreID", "Number") { HasStoreId = true },
            new TableInfo("Cashier", "StoreID", "Number") { HasStoreId = true, IncludeDefaultStoreID = true },
            new TableInfo("Batch", "StoreID", "BatchNumber") { HasStoreId = true },
            new TableInfo("SalesRep", "Number"),
            new TableInfo("ReasonCode", "Code", "Type"),
            new TableInfo("Currency", "Code"),
            new TableInfo("Tender", "Code"),
            new TableInfo("Department", "Code"),
            new TableInfo("Category", "Code"),
            new TableInfo("Supplier", "Code"),
            new TableInfo("Tax", "Code"),
            new TableInfo("ItemTax", "Code"),
            new TableInfo("ItemMessage", "Title"),
            new TableInfo("QuantityDiscount", "Description"),
            new TableInfo("Schedule", "Description"),
            new TableInfo("Dimension", "Description"),
            new TableInfo("ShippingCarrier", "Description"),
            new TableInfo("ShippingService", "Description"),
            new TableInfo("MELDADEX_ApplicationRole", "Name"),
            new TableInfo("POA_UOM", "Code"),
            new TableInfo("Item", "ItemLookupCode"),
            new TableInfo("ItemClass", "ItemLookupCode"),
            new TableInfo("Alias", "Alias"),
            new TableInfo("Customer", "AccountNumber"),
            new TableInfo("CustomerAlias", "Alias"),
            new TableInfo("ShipTo", "Name", "Address", "City"));

        private static Dictionary<string, TableInfo> Build(params TableInfo[] tables)
        {
            var result = new Dictionary<string, TableInfo>();
            foreach (TableInfo table in tables)
            {
                result.Add(table.TableName, table);
            }
            return result;
        }
    }
}
