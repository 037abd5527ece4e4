/*
 * Builds SQL commands from business objects. Jobs and fields are filtered by destination, and
 * purchase-and-transfer-order objects get special handling. Objects whose name starts with that
 * prefix go through GenerateCommandsForTO, which does three things in order: it rewrites price and
 * unit-cost fields of linked entry jobs into item lookups, runs normal base generation, and then
 * appends commands that recompute order totals. Validation of jobs, fields and foreign fields
 * first checks the item's destination against the configured Destination, then defers to the base
 * rules.
 */
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using static System.String;

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOClientSqlGenerator : BOSqlGenerator
    {
        /// <summary>
        /// Destination.None turns destination filtering off, because IsDestinationValid accepts
        /// everything when the configured destination is None.
        /// </summary>
        public MELDEZOClientSqlGenerator() : this(Destination.None)
        {
        }

        public MELDEZOClientSqlGenerator(Destination destination) => Destination = destination;

        /// <summary>
        /// Fixed at construction and compared with each job's or field's own destination during
        /// validation.
        /// </summary>
        public Destination Destination { get; }

        protected override void GenerateCommands(BusinessObject businessObject, List<SqlCommand> commands)
        {
            // A null name falls through to base generation, since the null-conditional comparison
            // yields null rather than true; the prefix match ignores case.
            if (businessObject.Name?.StartsWith("PurchaseAndTransferOrders (PO ID:", System.StringComparison.OrdinalIgnoreCase) == true)
            {
                this.GenerateCommandsForTO(businessObject, commands);
                // Returning here keeps base generation from running twice, because
                // GenerateCommandsForTO already calls it.
                return;
            }

            base.GenerateCommands(businessObject, commands);
        }
        protected override bool OnValidate(Job job)
        {
            //Validate Destination
            if (!IsDestinationValid(job.Destination))
                return false;

            return base.OnValidate(job);
        }
        protected override bool OnValidate(Field field)
        {
            //Validate Destination
            if (!IsDestinationValid(field.Destination))
                return false;

            return base.OnValidate(field);
        }
        protected override bool OnValidate(ForeignField field)
        {
            //Validate Destination
            if (!IsDestinationValid(field.Destination))
                return false;

            return base.OnValidate(field);
        }

        /// <summary>
        /// Accepts when either side is None and otherwise needs an exact match; for example, two
        /// different non-None destinations are rejected, but an item marked None passes any
        /// generator.
        /// </summary>
        private bool IsDestinationValid(Destination destination)
        {
            if (Destination == Destination.None)
                return true;

            if (destination == Destination.None)
                return true;

            return destination == Destination;
        }

        /// <summary>
        /// Order matters here. Field queries must be set before base.GenerateCommands builds
        /// commands from them, and the total updates are appended afterwards so they follow the
        /// base commands in the list.
        /// </summary>
        private void GenerateCommandsForTO(BusinessObject businessObject, List<SqlCommand> commands)
        {
            foreach (var job in businessObject.Jobs)
            {
                if (job.Name.Equals("Purchase order job", System.StringComparison.OrdinalIgnoreCase))
                {
                    var poTypeField = job.Fields.FirstOrDefault(o => o.Name.Equals("POType", System.StringComparison.OrdinalIgnoreCase));
                    // Only purchase order jobs whose POType field holds exactly the string "3" are
                    // changed; a job without that field is left as it is.
                    if (poTypeField != null && poTypeField.Value == "3")
                    {
                        foreach (var linkedJob in job.LinkedJobs)
                        {
                            // Each linked job is checked on its own, so several matching linked
                            // jobs each receive their own query.
                            if (linkedJob.Name.Equals("Order Entry Job", System.StringComparison.OrdinalIgnoreCase))
                            {
                                var idForeignField = linkedJob.ForeignFields.FirstOrDefault(o => o.Name.Equals("EntryID", System.StringComparison.OrdinalIgnoreCase));
                                var unitCostField = linkedJob.Fields.FirstOrDefault(f => f.Name.Equals("UnitCost", System.StringComparison.OrdinalIgnoreCase));
                                var rmsIdField = linkedJob.Fields.FirstOrDefault(f => f.Name.Equals("RmsId", System.StringComparison.OrdinalIgnoreCase));

                                // RmsId must exist even though its value is not used in the query;
                                // if any of the three fields is missing, no custom query is set.
                                if (idForeignField != null && unitCostField != null && rmsIdField != null)
                                {
                                    // Single quotes in the foreign value are doubled so the value
                                    // stays inside the SQL literal; COALESCE and ISNULL turn a
                                    // missing Item row or a null cost into 0.
                                    unitCostField.CustomSqlQuery = "COALESCE((SELECT ISNULL(cost,0) FROM Item WHERE SyncGuid = '" + idForeignField.Value?.Replace("'", "''") + "'),0)";
                                }
                            }
                            else if (linkedJob.Name.Equals("PurchaseOrderEntry", System.StringComparison.OrdinalIgnoreCase))
                            {
                                var idForeignField = linkedJob.ForeignFields.FirstOrDefault(o => o.Name.Equals("ItemId", System.StringComparison.OrdinalIgnoreCase));
                                var priceField = linkedJob.Fields.FirstOrDefault(f => f.Name.Equals("Price", System.StringComparison.OrdinalIgnoreCase));

                                if (idForeignField != null && priceField != null)
                                {
                                    // Same lookup pattern as above, but it reads Item.Price into
                                    // the Price field and is keyed by the ItemId foreign field.
                                    priceField.CustomSqlQuery = "COALESCE((SELECT ISNULL(Price,0) FROM Item WHERE SyncGuid = '" + idForeignField.Value?.Replace("'", "''") + "'),0)";
                                }
                            }
                        }
                    }
                }
            }

            // Runs standard generation with the rewritten fields; the commands it adds come before
            // the total updates below.
            base.GenerateCommands(businessObject, commands);

            //update totalamount of PO_Order
            foreach (var job in businessObject.Jobs)
            {
                if (job.Name.Equals("Purchase order job", StringComparison.OrdinalIgnoreCase))
                {
                    var poTypeField = job.Fields.FirstOrDefault(o => o.Name.Equals("POType", StringComparison.OrdinalIgnoreCase));
                    if (poTypeField != null && poTypeField.Value == "3")
                    {
                        // Only the first Order Entry Job supplies the OrderId; if there is none,
                        // no total update is added.
                        var po_orderJob = job.LinkedJobs.FirstOrDefault(j => j.Name.Equals("Order Entry Job", StringComparison.OrdinalIgnoreCase));
                        if (po_orderJob != null)
                        {
                            var orderIDForeignField = po_orderJob.ForeignFields.FirstOrDefault(o => o.Name.Equals("OrderId", StringComparison.OrdinalIgnoreCase));
                            var syncguidField = job.Fields.FirstOrDefault(o => o.Name.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase));


                            if (syncguidField != null && orderIDForeignField != null)
                            {
                                // Adds one identical update command for each linked job named
                                // POD_Order.
                                foreach (var linkedJob in job.LinkedJobs)
                                {
                                    if (linkedJob.Name.Equals("POD_Order", StringComparison.OrdinalIgnoreCase))
                                    {
                                        var cmd = new SqlCommand();
                                        // Sums UnitCost times Quantity, and for tax also times
                                        // TaxRate, over entries of the purchase order with this
                                        // job's SyncGuid. For example, entries 2×5 and 1×10 at
                                        // rate 0.1 give TotalAmount 20 and TotalTax 2, and an
                                        // empty set gives 0.
                                        cmd.CommandText = @"UPDATE POD_Order SET TotalAmount = (SELECT ISNULL(SUM(P.UnitCost * P.Quantity),0) FROM POD_OrderEntry P WHERE OrderID in (SELECT ID from PurchaseOrder WHERE SyncGuid = @SyncGuid)),
                                                    TotalTax = (SELECT ISNULL(SUM(P.UnitCost * P.Quantity * P.TaxRate),0) FROM POD_OrderEntry P WHERE OrderID in (SELECT ID from PurchaseOrder WHERE SyncGuid = @SyncGuid)) WHERE SyncGuid = @OrderSyncGuid";
                                        // Null values are mapped to DBNull, since SqlClient treats
                                        // a plain null parameter value as not supplied when the
                                        // command runs.
                                        cmd.Parameters.AddWithValue("@SyncGuid", (object)syncguidField.Value ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@OrderSyncGuid", (object)orderIDForeignField.Value ?? DBNull.Value);
                                        commands.Add(cmd);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
