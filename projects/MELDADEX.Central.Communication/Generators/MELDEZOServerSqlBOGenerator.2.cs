/*
 * Specializes SQL business-object job mapping for the Item table so that per-store values from
 * ItemDynamic travel with the Item job. MapJob sends Item templates to MapItemJob. That method
 * moves the fields named in ItemDynamicHelper.ItemDynamicMapping into a second template and maps
 * the Item job from the rest. It then maps the second template against a query that
 * RebuildItemDynamicQuery builds from the model's text, and appends each resulting job's fields to
 * the Item job, tagged with a Destination for that job's StoreID.
 */
using MELDADEX.Central.Communication.DataDefinition.Server;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Communication.Core.Base.DataDefinition;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOServerSqlBOGenerator : SqlBOGenerator
    {
        #region Constructor
        public MELDEZOServerSqlBOGenerator(System.Data.SqlClient.SqlConnection connection) : base(connection) { }
        public MELDEZOServerSqlBOGenerator(System.Data.SqlClient.SqlTransaction transaction) : base(transaction) { }
        #endregion

        #region Overrides
        /// <summary>
        /// Only templates whose Table is exactly "Item" take the dynamic path; every other table
        /// maps unchanged.
        /// </summary>
        protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
        {
            if (template.Table == "Item")
                return MapItemJob(template, model);

            return base.MapJob(template, model);
        }
        /// <summary>
        /// Runs the base verification first; for an Item update, each linked job carrying
        /// MapItemJob's job name gets IgnoreForUpdate set to its IgnoreForInsert, so a field
        /// skipped on insert is skipped on update too.
        /// </summary>
        protected override void OnVerifyJob(Job resultJob)
        {
            base.OnVerifyJob(resultJob);
            // when job is item for update, prepare update dynamic
            if (resultJob.Operation == JobOperation.Update && IsItemJob(resultJob))
            {
                foreach (var itemDynamicJob in resultJob.LinkedJobs.Where(o => o.Name == "Update Item From Item Dynamic"))
                {
                    // override Insert&Update flags to ignore when Item already has them
                    foreach (Field field in itemDynamicJob.Fields)
                        field.IgnoreForUpdate = field.IgnoreForInsert;
                    foreach (ForeignField field in itemDynamicJob.ForeignFields)
                        field.IgnoreForUpdate = field.IgnoreForInsert;
                }
            }
        }
        #endregion

        #region Functions
        private bool IsItemJob(Job job)
        {
            return job.Table == "Item";
        }
        private static string RebuildItemDynamicQuery(string itemQuery, JobTemplate template)
        {
            // Turns the item query into a subquery returning one item ID by replacing only the
            // first asterisk and removing every semicolon so the text can sit inside parentheses;
            // SELECT * FROM [Item] WHERE ...; becomes SELECT TOP(1) [ID] FROM [Item] WHERE ...
            var mappingValueQuery = new Regex(@"\*").Replace(itemQuery, "TOP(1) [ID]", 1).Replace(";", string.Empty);
            // The inner select numbers ItemDynamic rows per StoreID in no set order and renames
            // each mapped column to its mapping key; the outer RowIndex = 1 filter keeps one row
            // per store, so two rows for store 3 yield only one.
            var itemDynamicQuery = "SELECT RowIndex, [StoreID], [SyncGuid], "
                + string.Join(",",
                    ItemDynamicHelper.ItemDynamicMapping.Select(o => "[" + o.Key + "]")
                )
                + "  FROM"
                + "(SELECT ROW_NUMBER() OVER (PARTITION BY StoreID ORDER BY (SELECT NULL)) AS RowIndex, [StoreID], [SyncGuid], "
                // select columns
                + string.Join(",",
                    ItemDynamicHelper.ItemDynamicMapping.Select(o => "[" + o.Value + "] AS [" + o.Key + "]")
                )
                + " FROM [ItemDynamic] WHERE [ItemID] = ("
                    // load item ID 
                    + mappingValueQuery
                + ")) AS Result WHERE Result.RowIndex = 1";

            // handle tax
            var taxGenerator = template.ForeignFields.FirstOrDefault(o => o.Name == "TaxID");
            // With a TaxID foreign field, the inner [TaxID] AS [TaxID] item is swapped for the
            // field query and the outer list gains [FK_TaxID] ahead of [TaxID]; without one, the
            // plain column stays.
            if (taxGenerator != null)
            {
                var taxQuery = GetFieldQuery(taxGenerator, "ItemDynamic");
                itemDynamicQuery = itemDynamicQuery.Replace("[TaxID] AS [TaxID]", taxQuery);
                // add the FK_TaxID
                itemDynamicQuery = itemDynamicQuery.Replace(",[TaxID]", ",[FK_TaxID],[TaxID]");
            }

            return itemDynamicQuery;
        }
        public IEnumerable<Job> MapItemJob(JobTemplate template, object model)
        {
            // OnVerifyJob filters on this Name, so the two strings must change together.
            var itemDynamicJobTemplate = new JobTemplate()
            {
                IsMandatory = template.IsMandatory,  // need to set mandatory
                Table = "Item",  // update Item when get data
                Name = "Update Item From Item Dynamic",  // specific name
                Fields = new FieldCollection(),
                ForeignFields = new ForeignFieldCollection()
            };

            // add required fields
            itemDynamicJobTemplate.Fields.Add(
                new Field
                {
                    Name = "StoreID",
                    Type = System.Data.SqlDbType.Int,
                    IgnoreForInsert = true,
                    IgnoreForUpdate = true
                });
            // Both added fields are ignored on insert and update; SyncGuid is the sync key, and
            // StoreID supplies each mapped job's destination below.
            itemDynamicJobTemplate.Fields.Add(
                new Field
                {
                    Name = "SyncGuid",
                    Type = System.Data.SqlDbType.UniqueIdentifier,
                    IsSyncKey = true,
                    IgnoreForInsert = true,
                    IgnoreForUpdate = true
                });

            // move dynamic fields to dynamic template and keep include other fields
            foreach (var field in template.Fields.ToList())
            {
                // Moving rather than copying edits the caller's template, so a template mapped a
                // second time no longer holds these fields.
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name))
                {
                    template.Fields.Remove(field);
                    itemDynamicJobTemplate.Fields.Add(field);
                }
            }
            foreach (var field in template.ForeignFields.ToList())
            {
                if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name))
                {
                    template.ForeignFields.Remove(field);
                    itemDynamicJobTemplate.ForeignFields.Add(field);
                }
            }

            // prepare data
            if (!itemDynamicJobTemplate.Fields.Any() && !itemDynamicJobTemplate.ForeignFields.Any())
                return base.MapJob(template, model);

            var jobs = base.MapJob(template, model).ToList();
            var itemJob = jobs.FirstOrDefault(o => IsItemJob(o));
            // An item already in JobCached under its sync key is returned without its dynamic
            // values.
            if (itemJob != null && JobCached.ContainsKey(itemJob.SyncKey))
                return jobs;

            var itemDynamicQuery = RebuildItemDynamicQuery(model.ToString(), itemDynamicJobTemplate);

            // add linked job
            if (itemJob == null)
                return jobs;

            if (itemJob.LinkedJobs == null)
                itemJob.LinkedJobs = new JobCollection();
            // Jobs whose StoreID field is missing or not an integer are skipped, so their values
            // never reach the item job.
            foreach (var itemDynamicJob in base.MapJob(itemDynamicJobTemplate, itemDynamicQuery))
            {
                // corporate back destination
                var destination = itemDynamicJob.Fields.FirstOrDefault(o => o.Name == "StoreID");
                if (destination == null)
                    continue;
                if (!int.TryParse(destination.Value, out int desNum))
                    continue;

                // All fields of the job, StoreID and SyncGuid included, go onto the item job with
                // this destination; a StoreID value of "3" tags them with Destination(3).
                var desObj = new MELDADEX.Communication.Core.Models.Destination(desNum);
                foreach (Field field in itemDynamicJob.Fields)
                {
                    field.Destination = desObj;
                    itemJob.Fields.Add(field);
                }

                foreach (ForeignField field in itemDynamicJob.ForeignFields)
                {
                    field.Destination = desObj;
                    itemJob.ForeignFields.Add(field);
                }
            }
            return jobs;
        }

        #endregion
    }
}
