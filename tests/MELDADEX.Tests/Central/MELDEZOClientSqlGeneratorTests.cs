/*
 * Checks the SQL that MELDEZOClientSqlGenerator builds for one business object. TransferOrder
 * assembles a purchase-order job with POType 3 and three linked jobs: an order entry, a
 * purchase-order entry and a POD_Order. Two of the linked jobs point at the same Item sync guid,
 * and the order entry and POD_Order share the order sync guid. The test only inspects command
 * texts and parameters, without running them.
 */
using System.Data;
using System.Linq;
using MELDADEX.Central.Communication.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using Xunit;

namespace MELDADEX.Tests.Central
{
    public class MELDEZOClientSqlGeneratorTests
    {
        /// <summary>
        /// These two guids tie the jobs together: OrderSyncGuid is POD_Order's sync key and the
        /// order entry's OrderId, and ItemSyncGuid is the Item reference of both entries.
        /// </summary>
        const string OrderSyncGuid = "00500000-0000-0000-0000-000000000001";
        const string ItemSyncGuid = "00500000-0000-0000-0000-0000000000aa";

        /// <summary>
        /// Every job starts as an insert with an empty field list, and callers add fields and
        /// foreign fields afterward.
        /// </summary>
        static Job NewJob(string name, string table) => new Job { Name = name, Table = table, Operation = JobOperation.Insert, Fields = new FieldCollection() };

        static BusinessObject TransferOrder()
        {
            var po = NewJob("Purchase order job", "PurchaseOrder");
            po.Fields.Add(new Field { Name = "POType", Value = "3", Type = SqlDbType.Int });
            po.Fields.Add(new Field { Name = "SyncGuid", Value = "00500000-0000-0000-0000-0000000000f0", Type = SqlDbType.UniqueIdentifier, IsSyncKey = true });

            var orderEntry = NewJob("Order Entry Job", "POD_OrderEntry");
            // UnitCost and Price are given as "0" here. The assertions below instead look for a
            // cost or price read from Item by ItemSyncGuid.
            orderEntry.Fields.Add(new Field { Name = "UnitCost", Value = "0", Type = SqlDbType.Money });
            orderEntry.Fields.Add(new Field { Name = "RmsId", Value = "1", Type = SqlDbType.Int });
            orderEntry.ForeignFields.Add(new ForeignField { Name = "EntryID", Value = ItemSyncGuid, ReferenceTable = "Item", ReferenceColumn = "SyncGuid", Type = SqlDbType.UniqueIdentifier });
            orderEntry.ForeignFields.Add(new ForeignField { Name = "OrderId", Value = OrderSyncGuid, ReferenceTable = "POD_Order", ReferenceColumn = "SyncGuid", Type = SqlDbType.UniqueIdentifier });

            var poEntry = NewJob("PurchaseOrderEntry", "PurchaseOrderEntry");
            poEntry.Fields.Add(new Field { Name = "Price", Value = "0", Type = SqlDbType.Money });
            poEntry.ForeignFields.Add(new ForeignField { Name = "ItemId", Value = ItemSyncGuid, ReferenceTable = "Item", ReferenceColumn = "SyncGuid", Type = SqlDbType.UniqueIdentifier });

            var podOrder = NewJob("POD_Order", "POD_Order");
            podOrder.Fields.Add(new Field { Name = "SyncGuid", Value = OrderSyncGuid, Type = SqlDbType.UniqueIdentifier, IsSyncKey = true });

            // The three entries hang off the purchase order as linked jobs, and only the purchase
            // order sits in the business object's own job list.
            po.LinkedJobs = new JobCollection { orderEntry, poEntry, podOrder };
            return new BusinessObject { Name = "PurchaseAndTransferOrders (PO ID: 7)", Jobs = new JobCollection { po } };
        }

        [Fact]
        public void Transfer_order_takes_cost_and_price_from_the_item_and_updates_the_order_totals()
        {
            var commands = new MELDEZOClientSqlGenerator().GenerateCommand(TransferOrder());

            // Each entry insert is expected to contain an Item subquery with ISNULL inside and
            // COALESCE outside, so a missing Item row or a null value yields 0.
            Assert.Contains(commands, c => c.CommandText.Contains("INSERT INTO [POD_OrderEntry]")
                && c.CommandText.Contains("COALESCE((SELECT ISNULL(cost,0) FROM Item WHERE SyncGuid = '" + ItemSyncGuid + "'),0)"));
            Assert.Contains(commands, c => c.CommandText.Contains("INSERT INTO [PurchaseOrderEntry]")
                && c.CommandText.Contains("COALESCE((SELECT ISNULL(Price,0) FROM Item WHERE SyncGuid = '" + ItemSyncGuid + "'),0)"));

            // The totals update is expected to be the very last command, and to find the order
            // through the @OrderSyncGuid parameter rather than a literal in the text.
            var totals = commands.Last();
            Assert.StartsWith("UPDATE POD_Order SET TotalAmount", totals.CommandText);
            Assert.Equal(OrderSyncGuid, totals.Parameters["@OrderSyncGuid"].Value);
        }
    }
}
