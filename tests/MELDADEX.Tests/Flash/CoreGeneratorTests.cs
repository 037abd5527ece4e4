/*
 * Checks how an Item business object is built and turned into SQL. JobGenerator maps a model
 * through the ItemRule template into jobs, replacing local foreign IDs with sync GUIDs from a
 * ForeignKeyHolder. BOSqlGenerator then writes parameterised SQL that maps those GUIDs back to
 * local IDs. GenerateItem is shared with DataStringHelperTests, so both test classes use the same
 * fixed GUIDs and values.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using Xunit;

namespace MELDADEX.Tests.Flash
{
    public class CoreGeneratorTests
    {
        /// <summary>
        /// The model passed to GenerateJob. Its property names match the template's field names.
        /// </summary>
        public class Item
        {
            public Guid SyncGuid { get; set; }
            public string Description { get; set; }
            public int DepartmentID { get; set; }
        }

        /// <summary>
        /// Fixed GUIDs keep the expected sync keys and field values stable from run to run.
        /// </summary>
        private static readonly Guid ItemGuid = Guid.Parse("11111111-2222-3333-4444-555555555555");
        private static readonly Guid DepartmentGuid = Guid.Parse("99999999-8888-7777-6666-555555555555");

        // The rule an Item business object is built from: the item's own columns, and its
        // department sent by SyncGuid and turned back into the local ID by the receiver.
        internal static BusinessObject ItemRule() => new BusinessObject
        {
            Name = "Item",
            Jobs = new JobCollection { new Job { Name = "Item", Table = "Item" } },
            Prerequisites = new PrerequisiteCollection(),
            JobTemplates = new JobTemplateCollection
            {
                new JobTemplate
                {
                    // The template's order sets the order of job fields and of SQL columns:
                    // SyncGuid, Description, then the foreign DepartmentID.
                    Name = "Item",
                    Table = "Item",
                    Fields = new FieldCollection
                    {
                        new Field { Name = "SyncGuid", Type = SqlDbType.UniqueIdentifier, IsSyncKey = true },
                        new Field { Name = "Description", Type = SqlDbType.NVarChar },
                    },
                    ForeignFields = new ForeignFieldCollection
                    {
                        new ForeignField { Name = "DepartmentID", Type = SqlDbType.UniqueIdentifier, ReferenceTable = "Department", ReferenceColumn = "SyncGuid", ReferenceReturn = "ID" },
                    }
                }
            }
        };

        internal static BusinessObject GenerateItem(JobOperation operation)
        {
            // Registers Department ID "7" as DepartmentGuid. The model's DepartmentID of 7 is
            // found through this entry when the foreign field is built.
            var keys = new ForeignKeyHolder();
            keys.SetForeignKey("Department", "ID", "7", DepartmentGuid);
            // The generator is disposed when GenerateItem returns. The business object it returns
            // stays usable.
            using var generator = new JobGenerator(keys);
            return generator.GenerateJob(ItemRule(), operation, Destination.Central,
                new Item { SyncGuid = ItemGuid, Description = "Widget", DepartmentID = 7 });
        }

        [Fact]
        public void Job_generator_maps_the_model_through_its_template_into_one_job()
        {
            var bo = GenerateItem(JobOperation.Insert);

            var job = Assert.Single(bo.Jobs);
            // The sync key is the table name followed by the SyncGuid value, for example
            // "Item11111111-2222-3333-4444-555555555555".
            Assert.Equal((JobOperation.Insert, "Item", "Item" + ItemGuid), (job.Operation, job.Table, job.SyncKey));
            Assert.Equal(new[] { ("SyncGuid", ItemGuid.ToString()), ("Description", "Widget") }, job.Fields.Select(o => (o.Name, o.Value)));
            // The local department ID 7 is sent as the department's SyncGuid.
            Assert.Equal(DepartmentGuid.ToString(), Assert.Single(job.ForeignFields).Value);
            // The destination passed to GenerateJob becomes the object's OriginalSource, as an
            // int.
            Assert.Equal((int)Destination.Central, bo.OriginalSource);
        }

        [Fact]
        public void Sql_generator_turns_the_job_into_a_parameterised_insert()
        {
            // A single-job insert yields exactly one command.
            var command = Assert.Single(new BOSqlGenerator().GenerateCommand(GenerateItem(JobOperation.Insert)));

            // Whitespace is collapsed so only the SQL text is compared. IF NOT EXISTS skips rows
            // whose SyncGuid is already there. COALESCE writes 0 when no Department has the sent
            // GUID.
            Assert.Equal("-- Insert Item IF NOT EXISTS(SELECT 1 FROM [Item] WITH (NOLOCK) WHERE [SyncGuid] = @SyncGuid) " +
                         "INSERT INTO [Item] ([SyncGuid], [Description], [DepartmentID]) VALUES (@SyncGuid, @Description, " +
                         "COALESCE((SELECT TOP (1) [ID] FROM [Department] WITH (NOLOCK) WHERE [SyncGuid] = @DepartmentID), 0) )",
                         Regex.Replace(command.CommandText, @"\s+", " ").Trim());
            // DepartmentID travels as a UniqueIdentifier parameter holding the GUID. The SQL
            // subquery turns it back into the local ID.
            Assert.Equal(new[] { ("SyncGuid", SqlDbType.UniqueIdentifier), ("Description", SqlDbType.NVarChar), ("DepartmentID", SqlDbType.UniqueIdentifier) },
                         command.Parameters.Cast<System.Data.SqlClient.SqlParameter>().Select(o => (o.ParameterName, o.SqlDbType)));
        }

        [Fact]
        public void Sql_generator_updates_an_existing_row_or_inserts_a_new_one()
        {
            var command = Assert.Single(new BOSqlGenerator().GenerateCommand(GenerateItem(JobOperation.InsertOrUpdate)));

            const string department = "COALESCE((SELECT TOP (1) [ID] FROM [Department] WITH (NOLOCK) WHERE [SyncGuid] = @DepartmentID), 0)";
            // One command covers both cases. An existing row gets every column updated, SyncGuid
            // included, and a missing row is inserted with the same department lookup.
            Assert.Equal("-- InsertOrUpdate Item IF EXISTS(SELECT 1 FROM [Item] WITH (NOLOCK) WHERE [SyncGuid] = @SyncGuid) " +
                         $"UPDATE [Item] SET [SyncGuid] = @SyncGuid, [Description] = @Description, [DepartmentID] = {department} WHERE [SyncGuid] = @SyncGuid " +
                         $"ELSE INSERT INTO [Item] ([SyncGuid], [Description], [DepartmentID]) VALUES (@SyncGuid, @Description, {department} )",
                         Regex.Replace(command.CommandText, @"\s+", " ").Trim());
        }

        [Fact]
        public void Batch_mode_leaves_an_update_with_a_linked_insert_to_the_standard_commands()
        {
            // In batch mode, an Update job with a linked Insert job must still produce the
            // standard insert text.
            var bo = GenerateItem(JobOperation.Update);
            bo.BatchMode = true;
            bo.Jobs.Single().LinkedJobs.Add(GenerateItem(JobOperation.Insert).Jobs.Single());

            // The null check on Command allows entries that carry no command.
            Assert.Contains(new BOSqlGenerator().GenerateBoCommand(bo), o => o.Command?.CommandText.Contains("-- Insert Item") == true);
        }
    }
}
