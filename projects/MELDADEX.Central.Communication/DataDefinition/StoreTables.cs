/*
 * Store and central database tables as the data definitions name them with nameof(...): each class
 * is a table and carries only the columns the definitions name.
 */
using System;

namespace MELDADEX.Central.Communication.DataDefinition;

/// <summary>
/// Carries no columns, so only its table name is available; DailySales and POC_ItemPrice are the
/// same, and renaming any class here changes the table name nameof produces.
/// </summary>
internal sealed class Accounting { }
internal sealed class AccountReceivable { public int CustomerID; }
internal sealed class AccountType { public int ID; }
internal sealed class Alias { public int ItemID; }
internal sealed class Batch { public int BatchNumber; }
internal sealed class BlockSalesSchedule { public int ID; }
internal sealed class Cashier { public int ID; }
internal sealed class Category { public int ID, DepartmentID; }
/// <summary>
/// The only class whose single column is a Guid, spelled SyncGUID with GUID in capitals.
/// </summary>
internal sealed class Coupon { public Guid SyncGUID; }
internal sealed class Currency { public int ID; }
/// <summary>
/// The one class mixing int columns with a string column, AccountNumber, which CustomerAlias also
/// carries.
/// </summary>
internal sealed class Customer { public int ID, AccountTypeID, CashierID, PrimaryShipToID, SalesRepID; public string AccountNumber; }
internal sealed class CustomerAlias { public string AccountNumber; }
/// <summary>
/// Spelled CustomerId with a lower-case d, unlike Customer.ID; nameof returns the spelling exactly,
/// so changing it changes the column name the definitions use.
/// </summary>
internal sealed class CustomerExt { public int CustomerId; }
internal sealed class DailySales { }
internal sealed class Department { public int ID; }
internal sealed class Dimension { public int ID; }
/// <summary>
/// DimensionId also uses the lower-case d spelling.
/// </summary>
internal sealed class DimensionAttribute { public int DimensionId; }
internal sealed class DropPayout { public int BatchNumber, CashierID, ReasonCodeID; }
internal sealed class InventoryOffline { public int ItemID, PurchaseOrderID, ReasonCodeID; }
internal sealed class InventoryTransferLog { public int CashierID, ItemID, ReasonCodeID; }
/// <summary>
/// Thirteen int columns; ParentItem and TagAlongItem have no ID suffix, and their nameof strings
/// keep that form.
/// </summary>
internal sealed class Item { public int ID, BlockSalesScheduleID, CategoryID, DepartmentID, MessageID, ParentItem, QuantityDiscountID, SaleScheduleID, SubCategoryID, SupplierID, TagAlongItem, TaxID, TenderID; }
internal sealed class ItemClass { public int ID, CategoryID, DepartmentID, SupplierID, TaxID; }
internal sealed class ItemClassComponent { public int ItemClassID, ItemID; }
internal sealed class ItemExt { public int ItemID; }
internal sealed class ItemMessage { public int ID; }
/// <summary>
/// Ten numbered tax columns, TaxID01 through TaxID10, each with two digits.
/// </summary>
internal sealed class ItemTax { public int ID, TaxID01, TaxID02, TaxID03, TaxID04, TaxID05, TaxID06, TaxID07, TaxID08, TaxID09, TaxID10; }
internal sealed class Kit { public int ComponentItemID, KitItemID; }
internal sealed class MatrixAttributeDisplayOrder { public int ItemClassID; }
/// <summary>
/// The underscore is part of the table name nameof returns, as for POA_Item, POA_Supplier, POA_UOM
/// and POC_ItemPrice.
/// </summary>
internal sealed class MELDADEX_ApplicationRole { public int ID; }
internal sealed class MELDADEX_LoginRole { public int CashierID, ManagerRoleID, PosRoleID; }
internal sealed class Message { public int ID; }
internal sealed class OrderHistory { public int ID; }
/// <summary>
/// UnitOfMeasure is an int column here, and the three purchase units are PurchUOMID1 to PurchUOMID3
/// with no zero padding.
/// </summary>
internal sealed class POA_Item { public int ID, PurchUOMID1, PurchUOMID2, PurchUOMID3, TaxGroupID, UnitOfMeasure; }
internal sealed class POA_Supplier { public int ID, TaxGroupID; }
internal sealed class POA_UOM { public int ID; }
internal sealed class POC_ItemPrice { }
internal sealed class PurchaseOrder { public int ID, CurrencyID, SupplierID, WorksheetID; }
internal sealed class PurchaseOrderEntry { public int ID, ItemID, PurchaseOrderID; }
/// <summary>
/// Has no ID column of its own, only PurchaseOrderEntryID and SerialID.
/// </summary>
internal sealed class PurchaseOrderEntryDetail { public int PurchaseOrderEntryID, SerialID; }
internal sealed class QuantityDiscount { public int ID; }
internal sealed class ReasonCode { public int ID; }
internal sealed class SaleSchedule { public int ID; }
internal sealed class SalesRep { public int ID; }
internal sealed class Schedule { public int ID; }
internal sealed class ScheduleSegment { public int ScheduleID; }
internal sealed class Serial { public int ID, ItemID, TransactionEntryID; }
internal sealed class Shipping { public int OrderHistoryID, ServiceID; }
internal sealed class ShippingCarrier { public int ID; }
internal sealed class ShippingService { public int ID, CarrierID; }
internal sealed class ShipTo { public int ID, CustomerID; }
internal sealed class Substitute { public int ItemID, SubstituteItemID; }
internal sealed class Supplier { public int ID, CurrencyID; }
internal sealed class SupplierList { public int ItemID, SupplierID; }
internal sealed class Tax { public int ID; }
internal sealed class Tender { public int ID, CurrencyID; }
/// <summary>
/// Plural name, TenderDenominations, which nameof keeps exactly as written.
/// </summary>
internal sealed class TenderDenominations { public int TenderID; }
internal sealed class TransactionEntry { public int ID; }
internal sealed class Worksheet { public int ID; }
