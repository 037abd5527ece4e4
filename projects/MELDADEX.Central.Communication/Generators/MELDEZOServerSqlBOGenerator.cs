/*
 * Builds synchronisation jobs for item records and splits out the item fields that live per store
 * in ItemDynamic. MapJob sends every Item template to MapItemJob. That method moves the per-store
 * fields into a second template, then runs a rewritten query that returns one ItemDynamic row per
 * store. Each row's fields are tagged with that store's Destination and appended to the main item
 * job. OnVerifyJob later adjusts the update flags on linked jobs that carry the per-store
 * template's name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MELDADEX.Central.Communication.Generators;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using GenericField = MELDADEX.Communication.Core.Models.Field.Field;

namespace MELDADEX.Central.Communication.Generators {
    /// <summary>
    /// Mutates the JobTemplate passed to MapJob: for Item tables, any field found in
    /// ItemDynamicHelper.ItemDynamicMapping is removed from the caller's template.
    /// </summary>
    public class MELDEZOServerSqlBOGenerator : SqlBOGenerator {
        public MELDEZOServerSqlBOGenerator(System.Data.SqlClient.SqlConnection connection) : base(connection) {

        }

        public MELDEZOServerSqlBOGenerator(System.Data.SqlClient.SqlTransaction transaction) : base(transaction) {

        }

        /// <summary>
        /// Routes on table name only, so every template whose Table is "Item" takes the per-store
        /// path and all others keep the base behaviour.
        /// </summary>
        protected override IEnumerable<Job> MapJob(JobTemplate template, object model) {

            if (template.Table == "Item") {
                return MapItemJob(template, model);
            }

            return base.MapJob(template, model);
        }

        protected override void OnVerifyJob(Job resultJob) {
            base.OnVerifyJob(resultJob);

            //rimuovo isertforUpdate per variazioni successive alla prima
            if (resultJob.Operation == JobOperation.Update && this.IsItemJob(resultJob)) {
                // Matches by the name given to the per-store template in MapItemJob and
                // MELDEZOManagerMapItemJob, so renaming that template breaks this match.
                var itemDynamicJob = resultJob.LinkedJobs.Where(o => o.Name == "Update Item From Item Dynamic");

                foreach (var linkedJob in itemDynamicJob) {
                    foreach (var field in linkedJob.Fields) {
                        // StoreID and SyncGuid are built with both flags true and so stay ignored,
                        // while moved fields take their insert flag for updates too.
                        field.IgnoreForUpdate = field.IgnoreForInsert;
                    }

                    foreach (var field in linkedJob.ForeignFields) {
                        field.IgnoreForUpdate = field.IgnoreForInsert;
                    }
                }
            }
        }

        private bool IsItemJob(Job job) {
            return job.Table == "Item";
        }

        /// <summary>
        /// Turns the item query into a CTE that yields item IDs, then selects the mapped
        /// ItemDynamic columns for those items with one row per store.
        /// </summary>
        private static string RebuildItemDynamicQuery(string itemQuery, JobTemplate template) {

            // Only the first asterisk, the select list, is replaced, and the semicolon is dropped
            // so the text can sit inside the CTE. Example: "SELECT * FROM [Item] WHERE ID = 5;"
            // becomes "SELECT TOP(1) [ID] FROM [Item] WHERE ID = 5".
            var query = new Regex(@"\*").Replace(itemQuery, "TOP(1) [ID]", 1).Replace(";", string.Empty);
            var queryPrefix = string.Empty;
            // Adds the NOLOCK hint only when the item query lacks it, so a hint already present is
            // not doubled. The example above becomes "WITH ItemCTE AS (SELECT TOP(1) [ID] FROM
            // [Item] WITH (NOLOCK) WHERE ID = 5)".
            if (itemQuery.Contains("FROM [Item]") && !itemQuery.Contains("FROM [Item] WITH (NOLOCK)")) {
                queryPrefix = "WITH ItemCTE AS (" + query.Replace("FROM [Item]", "FROM [Item] WITH (NOLOCK)") + ")";
            } else {
                queryPrefix = "WITH ItemCTE AS (" + query + ")";
            }

            // The inner select aliases each mapped ItemDynamic column (value) to its item field
            // name (key). ROW_NUMBER partitioned by StoreID, filtered to RowIndex = 1, keeps
            // exactly one row per store. The outer select lists the aliased names.
            var queryBase = queryPrefix + " SELECT RowIndex, [StoreID], [SyncGuid], "
                        + string.Join(",", ItemDynamicHelper.ItemDynamicMapping.Select(o => "[" + o.Key + "]"))
                        + "  FROM(SELECT ROW_NUMBER() OVER (PARTITION BY StoreID ORDER BY (SELECT NULL)) AS RowIndex, [StoreID], [SyncGuid]"
                        + ", " + string.Join(",", ItemDynamicHelper.ItemDynamicMapping.Select(o => "[" + o.Value + "] AS [" + o.Key + "]"))
                                    //FROM
                        + " FROM [ItemDynamic] WITH(NOLOCK) INNER JOIN ItemCTE ON [ItemDynamic].ItemID = ItemCTE.ID) AS Result WHERE Result.RowIndex = 1";

            // The TaxID foreign field, when present, needs its own column expression instead of
            // the plain alias pair.
            var taxIDField = template.ForeignFields.FirstOrDefault(o => o.Name == "TaxID");

            if (taxIDField != null) {
                var taxIDQuery = SqlBOGenerator.GetFieldQuery(taxIDField, "ItemDynamic");
                // Works only when the mapping yields the literal text "[TaxID] AS [TaxID]";
                // otherwise the replacement finds nothing and the query is unchanged.
                queryBase = queryBase.Replace("[TaxID] AS [TaxID]", taxIDQuery);
                // Adds FK_TaxID to the outer select list, which the expression from GetFieldQuery
                // is expected to produce alongside TaxID.
                queryBase = queryBase.Replace(",[TaxID]", ",[FK_TaxID],[TaxID]");
            }

            return queryBase;

        }

        /// <summary>
        /// Returns the base jobs for the item, with each store's ItemDynamic values added to the
        /// item job as fields bound to that store's Destination.
        /// </summary>
        public IEnumerable<Job> MapItemJob(JobTemplate template, object model) {

            // StoreID identifies the target store of each returned row and SyncGuid is its sync
            // key. Both are ignored on insert and update, so they drive routing without being
            // written.
            JobTemplate itemDynamicTemplate = new JobTemplate() {
                Table = "Item",
                IsMandatory = template.IsMandatory,
                Name = "Update Item From Item Dynamic",
                Fields = new FieldCollection() {
                    new GenericField() {
                        Name = "StoreID",
                        Type=SqlDbType.Int,
                        IgnoreForInsert = true,
                        IgnoreForUpdate = true
                    },
                    new GenericField() {
                        Name = "SyncGuid",
                        Type=SqlDbType.UniqueIdentifier,
                        IsSyncKey=true,
                        IgnoreForInsert = true,
                        IgnoreForUpdate = true
                    }
                },
                ForeignFields = new ForeignFieldCollection()
            };

            // Looping over a ToList snapshot lets the loop remove fields from the live collection
            // while it runs.
            foreach (var field in template.Fields.ToList()) {
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name)) {
                    template.Fields.Remove(field);
                    itemDynamicTemplate.Fields.Add(field);
                }
            }

            foreach (var field in template.ForeignFields.ToList()) {
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name)) {
                    template.ForeignFields.Remove(field);
                    itemDynamicTemplate.ForeignFields.Add(field);
                }
            }

            // When no field belongs to ItemDynamic, the plain base mapping suffices and no extra
            // query runs.
            if (!itemDynamicTemplate.Fields.Any() && !itemDynamicTemplate.ForeignFields.Any()) {
                return base.MapJob(template, model);
            }

            // Materialised to a list so the item job found below can be changed and the same
            // instances returned.
            var result = base.MapJob(template, model).ToList();

            var itemJob = result.FirstOrDefault(o => IsItemJob(o));

            if (itemJob == null) {
                return result;
            }

            // An item job already cached for this sync key is returned without running the
            // per-store query again.
            if (this.JobCached.ContainsKey(itemJob.SyncKey)) {
                return result;
            }

            // model is taken as the item query text, so its ToString must return that SQL.
            var itemDynamicQuery = RebuildItemDynamicQuery(model.ToString(), itemDynamicTemplate);

            if (itemJob.LinkedJobs == null) {
                itemJob.LinkedJobs = new JobCollection();
            }

            // The query string becomes the model for the base mapping, which yields one job per
            // store row.
            foreach (var job in base.MapJob(itemDynamicTemplate, itemDynamicQuery)) {
                var storeFiled = job.Fields.FirstOrDefault(o => o.Name == "StoreID");
                if (storeFiled != null) {
                    var storeID = 0;
                    // A StoreID that does not parse as an int skips the whole row, so none of its
                    // fields reach the item job.
                    if (int.TryParse(storeFiled.Value, out storeID)) {

                        // All fields of one row share one Destination, so the item job can hold
                        // the same field name several times, once per store.
                        var destination = new Destination(storeID);
                        foreach (var field in job.Fields) {
                            field.Destination = destination;
                            itemJob.Fields.Add(field);
                        }

                        foreach (var field in job.ForeignFields) {
                            field.Destination = destination;
                            itemJob.ForeignFields.Add(field);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Maps the item job and adds the SaleType field for each store:
        /// 1. When the item is created the field is 0;
        /// 2. When the item is edited the field is 0 if the sale start and end dates are missing or invalid, or 1 when both dates are valid.
        /// </summary>
        public IEnumerable<Job> MELDEZOManagerMapItemJob(JobTemplate template, object model) {

            // Same flow as MapItemJob, with an added per-store SaleType field derived from that
            // store's sale dates.
            JobTemplate itemDynamicTemplate = new JobTemplate() {
                Table = "Item",
                IsMandatory = template.IsMandatory,
                Name = "Update Item From Item Dynamic",
                Fields = new FieldCollection() {
                    new GenericField() {
                        Name = "StoreID",
                        Type=SqlDbType.Int,
                        IgnoreForInsert = true,
                        IgnoreForUpdate = true
                    },
                    new GenericField() {
                        Name = "SyncGuid",
                        Type=SqlDbType.UniqueIdentifier,
                        IsSyncKey=true,
                        IgnoreForInsert = true,
                        IgnoreForUpdate = true
                    }
                },
                ForeignFields = new ForeignFieldCollection()
            };

            foreach (var field in template.Fields.ToList()) {
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name)) {
                    template.Fields.Remove(field);
                    itemDynamicTemplate.Fields.Add(field);
                }
            }

            foreach (var field in template.ForeignFields.ToList()) {
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name)) {
                    template.ForeignFields.Remove(field);
                    itemDynamicTemplate.ForeignFields.Add(field);
                }
            }

            if (!itemDynamicTemplate.Fields.Any() && !itemDynamicTemplate.ForeignFields.Any()) {
                return base.MapJob(template, model);
            }

            var result = base.MapJob(template, model).ToList();

            var itemJob = result.FirstOrDefault(o => IsItemJob(o));
            // Any SaleType the base mapping produced is dropped so that only the per-store values
            // added below remain.
            itemJob?.Fields.RemoveAll(o => o.Name == "SaleType");

            if (itemJob == null) {
                return result;
            }

            if (this.JobCached.ContainsKey(itemJob.SyncKey)) {
                return result;
            }

            var itemDynamicQuery = RebuildItemDynamicQuery(model.ToString(), itemDynamicTemplate);

            if (itemJob.LinkedJobs == null) {
                itemJob.LinkedJobs = new JobCollection();
            }

            foreach (var job in base.MapJob(itemDynamicTemplate, itemDynamicQuery)) {
                var storeFiled = job.Fields.FirstOrDefault(o => o.Name == "StoreID");
                if (storeFiled != null) {
                    var storeID = 0;
                    if (int.TryParse(storeFiled.Value, out storeID)) {

                        var destination = new Destination(storeID);
                        foreach (var field in job.Fields) {
                            field.Destination = destination;
                            itemJob.Fields.Add(field);
                        }

                        // Starts at "0" and is written on both insert and update, unlike the
                        // routing fields above.
                        GenericField fieldSaleType = new GenericField() {
                                    Name = "SaleType",
                                    Type = SqlDbType.Int,
                                    Destination = destination,
                                    Value = "0",
                                    DefaultValue = "0",
                                    IgnoreForInsert = false,
                                    IgnoreForUpdate = false
                            };
                            var fieldSaleStart = job.Fields.FirstOrDefault(o => o.Name == "SaleStartDate");
                            var dateSaleStart = System.DateTime.MinValue;
                            // Parses SaleStartDate. Of the chained checks, a year of at least 1950
                            // is the strictest, so an unparsable value or a year before 1950
                            // leaves the date invalid.
                            var dateStartValid = fieldSaleStart != null && System.DateTime.TryParse(fieldSaleStart.Value, out dateSaleStart)
                                && dateSaleStart > System.DateTime.MinValue && dateSaleStart > new DateTime(1900, 1, 1) && dateSaleStart > new DateTime(1753, 1, 1) && dateSaleStart.Year >= 1950;
                            var fieldSaleEnd = job.Fields.FirstOrDefault(o => o.Name == "SaleEndDate");
                            var dateSaleEnd = System.DateTime.MinValue;
                            // Same rule for SaleEndDate; a missing field also counts as invalid.
                            var dateEndValid = fieldSaleEnd != null && System.DateTime.TryParse(fieldSaleEnd.Value, out dateSaleEnd)
                                && dateSaleEnd > System.DateTime.MinValue && dateSaleEnd > new DateTime(1900, 1, 1) && dateSaleEnd > new DateTime(1753, 1, 1) && dateSaleEnd.Year >= 1950;
                            // Only both dates valid gives "1"; one valid date alone keeps "0". No
                            // comparison between the two dates is made.
                            if (dateStartValid && dateEndValid)
                            {
                                fieldSaleType.Value = "1";
                            }

                            // Added after the row's own fields and bound to the same store
                            // Destination.
                            itemJob.Fields.Add(fieldSaleType);
                            
                        
                        // Foreign fields take the same store Destination as the plain fields of
                        // their row.
                        foreach (var field in job.ForeignFields) {
                            field.Destination = destination;
                            itemJob.ForeignFields.Add(field);
                        }
                    }
                }
            }

            // The returned list contains the same item job instance that received the per-store
            // fields.
            return result;
        }




    }
}
