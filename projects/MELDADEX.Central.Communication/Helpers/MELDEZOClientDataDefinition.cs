/*
 * Describes the client's tables by overriding two hooks of the shared DataDefinition base.
 * OnInitializeTables registers a fixed set of specific table definitions. OnGetTable lets lookups
 * of any other table name succeed by first registering a generic MELDEZOClientTableDefinition
 * built from that name. Both hooks go through the base AddTable, so explicit and generated tables
 * sit in one collection.
 */
using MELDADEX.Central.Communication.DataDefinition.Client;
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.Helpers
{
    public class MELDEZOClientDataDefinition : global::MELDADEX.Communication.Core.Base.DataDefinition.DataDefinition
    {
        public MELDEZOClientDataDefinition()
        {
        }

        /// <summary>
        /// Registers 39 specific definitions, one AddTable call each, covering areas such as time
        /// cards, transactions, customers, items, taxes, tenders, vouchers, orders and purchase
        /// orders.
        /// </summary>
        protected override void OnInitializeTables()
        {
            AddTable(new MELDEZOClientTimeCardDefinition());
            AddTable(new MELDEZOClientTimeClockDefinition());
            AddTable(new MELDEZOClientTransactionDefinition());
            AddTable(new MELDEZOClientTransactionEntryDefinition());
            AddTable(new MELDEZOClientCustomerDefinition());
            AddTable(new MELDEZOClientShipToDefinition());
            AddTable(new MELDEZOClientCustomerAliasDefinition());
            AddTable(new MELDEZOClientSupplierDefinition());
            AddTable(new MELDEZOClientSupplierListDefinition());
            AddTable(new MELDEZOClientAliasDefinition());
            AddTable(new MELDEZOClientCategoryDefinition());
            AddTable(new MELDEZOClientDepartmentDefinition());
            AddTable(new MELDEZOClientItemClassComponentDefinition());
            AddTable(new MELDEZOClientItemClassDefinition());
            AddTable(new MELDEZOClientItemDefinition());
            AddTable(new MELDEZOClientItemTaxDefinition());
            AddTable(new MELDEZOClientSubstituteDefinition());
            AddTable(new MELDEZOClientBatchDefinition());
            AddTable(new MELDEZOClientTaxEntryDefinition());
            AddTable(new MELDEZOClientTaxTotalsDefinition());
            AddTable(new MELDEZOClientTenderEntryDefinition());
            AddTable(new MELDEZOClientTenderTotalsDefinition());
            AddTable(new MELDEZOClientDailySalesDefinition());
            AddTable(new MELDEZOClientSerialDefinition());
            AddTable(new MELDEZOClientVoucherDefinition());
            AddTable(new MELDEZOClientVoucherEntryDefinition());
            AddTable(new MELDEZOClientVoucherFormatNumberDefinition());
            AddTable(new MELDEZOClientOrderDefinition());
            AddTable(new MELDEZOClientOrderEntryDefinition());
            AddTable(new MELDEZOClientOrderHistoryDefinition());
            AddTable(new MELDEZOClientNonTenderTransactionDefinition());
            AddTable(new MELDEZOClientDropPayoutDefinition());
            AddTable(new MELDEZOClientPaymentDefinition());
            AddTable(new MELDEZOClientAccountingDefinition());
            AddTable(new MELDEZOClientAccountReceivableDefinition());
            AddTable(new MELDEZOClientPurchaseOrderDefinition());
            AddTable(new MELDEZOClientPurchaseOrderEntryDefinition());
            AddTable(new MELDEZOClientPurchaseOrderEntryDetailDefinition());
            AddTable(new MELDEZOClientTenderDefinition());
        }

        /// <summary>
        /// Resolves a table by name and creates a generic definition on demand for names nobody
        /// registered. For example, a first lookup of an unregistered name "Foo" adds
        /// MELDEZOClientTableDefinition("Foo") and then returns the base result.
        /// </summary>
        protected override TableDefinition OnGetTable(string tableName)
        {
            // The HasTable check stops a second lookup of "Foo" from adding a duplicate
            // definition. It also keeps the specific definitions from OnInitializeTables from
            // being replaced by generic ones.
            if (!HasTable(tableName))
            {
                AddTable(new MELDEZOClientTableDefinition(tableName));
            }

            // The base lookup runs only after the name has been made present.
            return base.OnGetTable(tableName);
        }
    }
}
