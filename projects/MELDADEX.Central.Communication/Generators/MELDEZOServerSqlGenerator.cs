/*
 * Generates SQL commands for business objects on the central server, splits item data between the
 * Item and ItemDynamic tables, and records inserted or updated rows in GlobalCatalog.
 * OnGenerateBoCommand first runs GenerateItemDynamicJobs, which moves or copies ItemDynamic-mapped
 * fields out of each Item job into a companion ItemDynamic job. It then generates the item
 * commands and appends the ItemDynamic ones. GenerateQuery adds the GlobalCatalog statement to
 * each job's query. The OnValidate overloads reject jobs and fields bound to any destination other
 * than None or Central.
 */
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core.Base.DataDefinition;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static MELDADEX.Central.Communication.Helpers.ItemDynamicHelper;

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOServerSqlGenerator : BOSqlGenerator
    {
        #region Private Fields
        /// <summary>
        /// Quantity columns each ItemDynamic job must carry, so a newly inserted ItemDynamic row
        /// gets a value for them.
        /// </summary>
        private static readonly List<string> RequireColumns = new List<string> { "Quantity", "QuantityCommitted" };
        #endregion

        #region Protected Methods
        /// <summary>
        /// The ItemDynamic jobs are built before base generation because GenerateItemDynamicJobs
        /// removes moved fields from the original Item jobs; run afterwards, the item commands
        /// would still write those fields to Item.
        /// </summary>
        protected override List<MELDADEXBoCommand> OnGenerateBoCommand(BusinessObject businessObject)
        {
            // prepare item dynamic jobs
            var itemDynamicJobs = GenerateItemDynamicJobs(businessObject);

            var response = base.OnGenerateBoCommand(businessObject);
            // A null base response falls back to generating commands straight from the business
            // object and wrapping each SqlCommand.
            if (response == null)
            {
                var commands = new List<SqlCommand>();
                // when no conflict project found, direct to generate
                base.GenerateCommands(businessObject, commands);
                response = commands
                    .Select(o => new MELDADEXBoCommand(o))
                    .ToList();
            }

            // The check is false when Jobs is null or empty. ItemDynamic commands come after the
            // item commands, so in list order an item exists before its ItemDynamic row looks it
            // up by SyncGuid.
            if (itemDynamicJobs.Jobs?.Count > 0)
            {
                response.AddRange(
                    base.OnGenerateBoCommand(itemDynamicJobs)
                );
            }

            return response;
        }
        /// <summary>
        /// Appends the GlobalCatalog statement, possibly empty, to the base query and passes the
        /// business object's OriginalSource as the store ID.
        /// </summary>
        protected override string GenerateQuery(BusinessObject businessObject, Job job)
        {
            var query = base.GenerateQuery(businessObject, job);
            var gcQuery = GetGCQuery(job, businessObject.OriginalSource);

            return query + gcQuery;
        }

        /// <summary>
        /// Each overload rejects its job or field when IsDestinationValid fails, before base
        /// validation runs.
        /// </summary>
        protected override bool OnValidate(Job job)
        {
            if (!IsDestinationValid(job.Destination))
                return false;

            return base.OnValidate(job);
        }
        protected override bool OnValidate(Field field)
        {
            if (!IsDestinationValid(field.Destination))
                return false;

            return base.OnValidate(field);
        }
        protected override bool OnValidate(ForeignField field)
        {
            if (!IsDestinationValid(field.Destination))
                return false;

            return base.OnValidate(field);
        }
        #endregion

        #region General Properties
        /// <summary>
        /// Fixed to Central; IsDestinationValid compares every job, field and foreign field against
        /// it.
        /// </summary>
        public Destination Destination { get; } = Destination.Central;
        #endregion

        #region Privates Methods
        /// <summary>
        /// Apart from None, the destination must equal the Destination property, which is Central.
        /// </summary>
        private bool IsDestinationValid(Destination destination)
        {
            // ignore busines destination so the central job can be work on any single store
            if (destination == Destination.None)
                return true;

            return destination == Destination;
        }
        /// <summary>
        /// Returns extra SQL that registers the row in GlobalCatalog for this store, or an empty
        /// string when any of the checks below fails.
        /// </summary>
        private string GetGCQuery(Job job, int storeID)
        {
            /*
             * check/update in global catalog if not exist
             */
            if (storeID == 0)
                return string.Empty;
            // InsertOrUpdate is not accepted here, so ItemDynamic jobs, which use it, get no
            // GlobalCatalog statement.
            if (job.Operation != JobOperation.Insert && job.Operation != JobOperation.Update)
                return string.Empty;
            if (!GlobalCatalogHelpers.Contains(job.Table))
                return string.Empty;

            // skip tables with no sync key
            if (!job.Fields.Any(o => o.IsSyncKey && o.Name == "SyncGuid"))
                return string.Empty;

            // @SyncGuid is not formatted in, so the statement depends on the job's command
            // defining that parameter. Example: storeID 12 on an Item insert adds a row with that
            // SyncGuid, store 12 and table 'Item' unless a row with that SyncGuid and store 12
            // already exists.
            return string.Format(@"
                IF NOT EXISTS(SELECT 1 FROM [GlobalCatalog] WITH (NOLOCK) WHERE [SyncGuid] = @SyncGuid AND [StoreID] = {0})
                    INSERT INTO [GlobalCatalog] ([SyncGuid] ,[StoreId] ,[TableName] ,[CreatedOn] ,[UpdatedOn] ,[IsActive]) VALUES (@SyncGuid, {1}, '{2}', GETDATE(),  GETDATE(), 1)", storeID, 
                storeID, 
                job.Table
            );
        }
        /// <summary>
        /// Returns a separate batch-mode business object that copies the input's metadata, but the
        /// input is still changed: its Item jobs lose every moved field.
        /// </summary>
        private BusinessObject GenerateItemDynamicJobs(BusinessObject businessObject)
        {
            // new instance, keep original untouched
            var itemDynamicJobs = new BusinessObject
            {
                BatchMode = true,
                BuildVersion = businessObject.BuildVersion,
                Destination = businessObject.Destination,
                Jobs = new JobCollection(),
                ModuleName = businessObject.ModuleName,
                OriginalSource = businessObject.OriginalSource,
                StackTrace = businessObject.StackTrace,
                Name = $"Update ItemDynamic for \"{businessObject.Name}\""
            };

            // create job to update ItemDynamic based on Item
            foreach (var itemJob in businessObject.Jobs.Where(o => o.Table == "Item").ToList())
            {
                // One InsertOrUpdate job per Item job that has a SyncGuid field, carrying at least
                // the two required quantity columns; its sync key prefixes the item's, so item key
                // ABC gives ItemDynamicForABC.
                var itemDynamicJob = new Job
                {
                    Table = "ItemDynamic",
                    IsMandatory = itemJob.IsMandatory,
                    Name = "Item Dynamic",
                    Operation = JobOperation.InsertOrUpdate,
                    Fields = new FieldCollection(),
                    ForeignFields = new ForeignFieldCollection(),
                    SyncKey = $"ItemDynamicFor{itemJob.SyncKey}"
                };

                // move dynamic fields to dynamic template and keep include other fields
                var itemSyncKey = itemJob.Fields?.FirstOrDefault(o => o.Name == "SyncGuid");
                // An Item job without a SyncGuid field, or with null Fields, gets no ItemDynamic
                // job because the ItemID lookup below needs that value.
                if (itemSyncKey != null)
                {
                    foreach (var field in itemJob.Fields.ToList())
                    {
                        if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name))
                        {
                            // maintain field if it is complex relation field
                            var dynamicField = field;
                            // Fields kept in both tables are cloned so the rename below leaves the
                            // Item job's own field unchanged. Other fields are removed from Item
                            // and renamed in place to their ItemDynamic column.
                            if (!ItemDynamicHelper.FieldsInBothItemTables.Contains(field.Name))
                                itemJob.Fields.Remove(field);
                            else
                                dynamicField = (field.Clone() as Field);
                            dynamicField.Name = ItemDynamicHelper.ItemDynamicMapping[field.Name];
                            itemDynamicJob.Fields.Add(dynamicField);

                            // add snapshot if found
                            if (ItemDynamicHelper.ItemDynamicSnapShotColMappings.ContainsKey(dynamicField.Name))
                            {
                                // The snapshot lookup uses the renamed ItemDynamic name, and the
                                // clone carries the same value under the snapshot column name.
                                var cloneCol = (dynamicField.Clone() as Field);
                                cloneCol.Name = ItemDynamicHelper.ItemDynamicSnapShotColMappings[dynamicField.Name];
                                itemDynamicJob.Fields.Add(cloneCol);
                            }
                        }
                    }
                    // Foreign fields go through the same move, clone, rename and snapshot steps as
                    // plain fields.
                    foreach (var field in itemJob.ForeignFields.ToList())
                    {
                        if (ItemDynamicHelper.ItemDynamicMapping.ContainsKey(field.Name))
                        {
                            // maintain field if it is complex relation field
                            var dynamicField = field;
                            if (!ItemDynamicHelper.FieldsInBothItemTables.Contains(field.Name))
                                itemJob.ForeignFields.Remove(field);
                            else
                                dynamicField = (field.Clone() as ForeignField);
                            dynamicField.Name = ItemDynamicHelper.ItemDynamicMapping[field.Name];
                            itemDynamicJob.ForeignFields.Add(dynamicField);

                            if (ItemDynamicHelper.ItemDynamicSnapShotColMappings.ContainsKey(dynamicField.Name))
                            {
                                var cloneCol = (dynamicField.Clone() as ForeignField);
                                cloneCol.Name = ItemDynamicHelper.ItemDynamicSnapShotColMappings[dynamicField.Name];
                                itemDynamicJob.ForeignFields.Add(cloneCol);
                            }
                        }
                    }

                    // ensure require columns
                    foreach (var requireColumn in RequireColumns)
                    {
                        // The check compares against renamed ItemDynamic names. A missing column
                        // is added as 0 with IgnoreForUpdate, so a new row starts at 0 and an
                        // existing row keeps its quantity.
                        if (!itemDynamicJob.Fields.Any(o => o.Name == requireColumn))
                        {
                            itemDynamicJob.Fields.Add(
                                new Field { Name = requireColumn, Value = "0", IgnoreForUpdate = true }
                            );
                        }
                    }

                    // StoreId comes from OriginalSource, so 7 gives "7", and it forms half of the
                    // row's sync key.
                    if (itemDynamicJob.Fields.Count > 0 || itemDynamicJob.ForeignFields.Count > 0)
                    {
                        // add primary key that require
                        itemDynamicJob.Fields.Add(new Field { IsSyncKey = true, Name = "StoreId", Value = businessObject.OriginalSource.ToString() });
                        // ItemID is resolved by finding the Item row whose SyncGuid equals the
                        // item's SyncGuid value and taking its ID. It completes the sync key with
                        // StoreId and is not rewritten on update.
                        itemDynamicJob.ForeignFields.Add(
                            new ForeignField
                            {
                                IsSyncKey = true, 
                                Name = "ItemID", 
                                ReferenceTable = "Item", 
                                ReferenceColumn = "SyncGuid", 
                                ReferenceReturn = "ID", 
                                Value = itemSyncKey.Value, 
                                Type = SqlDbType.UniqueIdentifier, 
                                ForeignType = SqlDbType.Int,
                                IgnoreForUpdate = true
                            }
                        );
                        itemDynamicJobs.Jobs.Add(itemDynamicJob);
                    }
                }
            }

            return itemDynamicJobs;
        }


        #endregion
    }
}
