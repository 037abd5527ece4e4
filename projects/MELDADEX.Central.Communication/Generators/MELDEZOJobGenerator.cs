using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Framework.Extensions;

#pragma warning disable CS0618 // Type or member is obsolete

namespace MELDADEX.Central.Communication.Generators
{
    [Obsolete("Please use MELDEZOServerJobGenerator or MELDEZOClientJobGenerator instead this class.")]
    public class MELDEZOJobGenerator : JobGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOJobGenerator" /> class.
        /// </summary>
        public MELDEZOJobGenerator() : base(ForeignKeyHolder.Empty)
        {
            SqlAutoFillMode = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOJobGenerator" /> class.
        /// </summary>
        /// <param name="foreignKeyHolder">The foreign key holder.</param>
        public MELDEZOJobGenerator(ForeignKeyHolder foreignKeyHolder) : base(foreignKeyHolder)
        {
            SqlAutoFillMode = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOJobGenerator" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public MELDEZOJobGenerator(SqlConnection connection) : base(new SQLForeignKeyHolder(connection))
        {
            SqlAutoFillMode = true;

            SqlBOGenerator = GetSqlBOGenerator(connection);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOJobGenerator"/> class.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        public MELDEZOJobGenerator(SqlTransaction transaction) : base(new SQLForeignKeyHolder(transaction))
        {
            SqlAutoFillMode = true;

            SqlBOGenerator = GetSqlBOGenerator(transaction);
        }

        /// <summary>
        /// Gets the value to enable or disable the SQL AutoFill generator.
        /// </summary>
        public bool SqlAutoFillMode { get; }

        /// <summary>
        /// Gets the SQL BusinessObject generator (only holds value when SQL auto-fill mode is on).
        /// </summary>
        /// <value>
        /// The SQL BO generator.
        /// </value>
        public SqlBOGenerator SqlBOGenerator { get; }

        /// <summary>
        /// Builds the prerequisite jobs, using the SQL BusinessObject generator when SQL auto-fill mode is on.
        /// </summary>
        public override JobCollection BuildPrerequisiteJobs(PrerequisiteCollection prerequisites, Destination originalSource, JobTemplateCollection jobTemplates, string ruleFileFolder)
        {
            if (this.SqlAutoFillMode)
            {
                return SqlBOGenerator.BuildPrerequisiteJobs(prerequisites, originalSource, jobTemplates, ruleFileFolder);
            }
            else
            {
                return base.BuildPrerequisiteJobs(prerequisites, originalSource, jobTemplates, ruleFileFolder);
            }
        }

        /// <summary>
        /// Sets the reference table of the POD_OrderEntry EntryID foreign field from the entry type of the model.
        /// </summary>
        public static JobTemplate ModifyPOD_OrderEntryTemplate(JobTemplate template, object model)
        {
            if (template.Table != "POD_OrderEntry")
                return template;

            template = template.Clone() as JobTemplate;
            var entry = template.ForeignFields.FirstOrDefault(o => o.Name == "EntryID");
            if (entry != null)
            {
                if (model.GetPropertyValue("EntryType") is int o)
                {
                    switch (o)
                    {
                        case 1:
                            entry.ReferenceTable = "ItemClass";
                            break;
                        case 2:
                            entry.ReferenceTable = "Item";
                            break;
                        case 3:
                            entry.ReferenceTable = "POA_Charge";
                            break;

                    }
                }
            }
            return template;
        }

        protected override string GetTableName(object model)
        {
            return MELDEZOClientDataHelper.GetTableName(model);
        }

        protected override void OnDispose()
        {
            SqlBOGenerator?.Dispose();

            base.OnDispose();
        }

        protected virtual SqlBOGenerator GetSqlBOGenerator(SqlConnection connection)
        {
            return new SqlBOGenerator(connection);
        }

        protected virtual SqlBOGenerator GetSqlBOGenerator(SqlTransaction transaction)
        {
            return new SqlBOGenerator(transaction);
        }

        protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
        {
            if (template.Table == "POD_OrderEntry")
            {
                template = ModifyPOD_OrderEntryTemplate(template, model);
            }
            return base.MapJob(template, model);
        }
    }
}
