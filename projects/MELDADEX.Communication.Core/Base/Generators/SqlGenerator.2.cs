/*
 * Turns a business object's jobs into SQL Server commands. GenerateCommand expands the jobs with
 * their linked jobs and can reorder them. It drops jobs and fields that the overridable OnValidate
 * hooks reject, builds each query text by the job's operation, and adds one parameter per distinct
 * field name. GenerateBoCommand first tries batch mode, where update-only jobs that share a name
 * become one UPDATE joined to a DataTable of their rows; otherwise it wraps the per-job commands.
 * Foreign fields are filled by subqueries against their reference tables, usually with a COALESCE
 * default.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MELDADEX.Communication.Core.Base.Generators
{
    public abstract class SqlGenerator : ISqlGenerator, IDisposable
    {
        #region Constructors

        protected SqlGenerator() { }

        #endregion

        #region Interfaces

        /// <summary>
        /// The OnGenerateBoCommand hook gets the first try; a null or empty result falls back to
        /// one MELDADEXBoCommand per SqlCommand from GenerateCommand.
        /// </summary>
        public List<MELDADEXBoCommand> GenerateBoCommand(BusinessObject businessObject)
        {
            var commands = OnGenerateBoCommand(businessObject);

            if (commands == null || commands.Count == 0)
            {
                commands = GenerateCommand(businessObject).Select(o => new MELDADEXBoCommand(o)).ToList();
            }

            return commands;
        }

        /// <summary>
        /// Jobs that fail validation or build an empty query add nothing, so the list can be empty
        /// even for a business object with jobs.
        /// </summary>
        public List<SqlCommand> GenerateCommand(BusinessObject businessObject)
        {
            var commands = new List<SqlCommand>();

            GenerateCommands(businessObject, commands);

            return commands;
        }

        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// The three Validate overloads only forward to the OnValidate hooks, which accept
        /// everything unless a derived class overrides them.
        /// </summary>
        public bool Validate(Job job)
        {
            return OnValidate(job);
        }

        public bool Validate(Field field)
        {
            return OnValidate(field);
        }

        public bool Validate(ForeignField foreignField)
        {
            return OnValidate(foreignField);
        }

        #endregion

        #region Protecteds

        /// <summary>
        /// Generate the commands to run against the DB from the jobs expanded by
        /// <see cref="ExpandJobs(BusinessObject)"/>.
        /// </summary>
        protected virtual void GenerateCommands(BusinessObject businessObject, List<SqlCommand> commands)                                                     
        {
            var jobs = ExpandJobs(businessObject);
            if (jobs == null || jobs.Count == 0) return;          

            // Each job gets a weight: a job's related jobs receive its weight plus one, added to
            // whatever they already hold, and commands are emitted in ascending weight. Example: A
            // links B and B links C, which expand to A, B, C. A is 0, so B becomes 0+0+1 = 1 and C
            // becomes 0+1+1 = 2. A key named as related by two jobs of weight 0 collects 1 + 1 =
            // 2.
            if (businessObject.AllowReorderJobs)
            {
                int count = 0;
               var groups = new Dictionary<string, int>();

                for (; count < jobs.Count; count++)
                {
                    var currentJob = jobs[count];
                    if (!groups.ContainsKey(currentJob.SyncKey))
                        groups.Add(currentJob.SyncKey, 0);

                    foreach (var relatedKey in currentJob.RelatedJobs)
                    {
                        if (!string.IsNullOrWhiteSpace(relatedKey))
                        {
                            if (!groups.ContainsKey(relatedKey))
                                groups.Add(relatedKey, 0);

                            groups[relatedKey] = groups[relatedKey] + groups[currentJob.SyncKey] + 1;
                        }
                    }
                }

                // OrderBy is stable, so jobs of equal weight keep their expanded order.
                foreach (var job in jobs.OrderBy(o => groups[o.SyncKey]))
                {
                    GenerateCommand(businessObject, job, commands);
                }
            }
            else
            {
                // Without reordering, commands follow the expanded order, each parent ahead of its
                // linked jobs.
                foreach (var job in jobs)
                {
                    GenerateCommand(businessObject, job, commands);
                }
            }
        }

        /// <summary>
        /// Flattens the jobs of the business object into a list for
        /// <see cref="GenerateCommand(BusinessObject, Job)"/>. Every job gets a sync key,
        /// and the linked jobs of a job are inserted right after it and recorded as its related jobs.
        /// </summary>
        protected virtual List<Job> ExpandJobs(BusinessObject businessObject)
        {
            // ToList makes a new list, so inserting linked jobs leaves businessObject.Jobs as it
            // is; the Job objects are shared, though, and keep the sync keys and related keys set
            // here.
            var jobs = businessObject.Jobs.ToList();
            if (jobs == null || jobs.Count == 0)
                return new List<Job>();

            // jobs.Count is read on every pass, so linked jobs inserted below are visited too and
            // their own linked jobs are expanded in turn.
            for (int count = 0; count < jobs.Count; count++)
            {
                var currentJob = jobs[count];
                // A key already set is kept, so running the expansion again leaves the same keys.
                if (string.IsNullOrWhiteSpace(currentJob.SyncKey))
                    currentJob.SyncKey = Guid.NewGuid().ToString();

                if (currentJob.LinkedJobs != null && currentJob.LinkedJobs.Count > 0)
                {
                    // Linked jobs get their keys before those keys are copied into RelatedJobs, so
                    // no blank key is recorded.
                    foreach (var linkedJob in currentJob.LinkedJobs.Where(o => string.IsNullOrWhiteSpace(o.SyncKey)))
                        linkedJob.SyncKey = Guid.NewGuid().ToString();

                    currentJob.RelatedJobs.AddRange(currentJob.LinkedJobs.Select(o => o.SyncKey));
                    jobs.InsertRange(count + 1, currentJob.LinkedJobs);
                } 
            }

            return jobs;
        }
        /// <summary>
        /// Generate a SqlCommand for a single sql query and attached parameters.
        /// </summary>
        protected virtual SqlCommand GenerateCommand(BusinessObject businessObject, Job job)
        {
            // A job the hook rejects yields null, which the list-building overload drops.
            if (!Validate(job)) return null;
            var command = new SqlCommand();

            // The forwarded flag changes the queries: forwarded inserts leave primary keys out,
            // and foreign lookups then return ReferenceReturn rather than ReferenceDestination.
            job.IsForwardedJob = businessObject.IsForwardedJob;

            // The filtered collections replace the job's own, so the query text and the parameters
            // are both built from the fields that passed validation.
            job.Fields = new FieldCollection(job.Fields.Where(o => Validate(o)));
            job.ForeignFields = new ForeignFieldCollection(job.ForeignFields.Where(o => Validate(o)));

            command.CommandText = GenerateQuery(businessObject, job);
            if (!string.IsNullOrWhiteSpace(command.CommandText))
            {
                // Clean queries refer only to a foreign field's parameter, so plain fields are not
                // added as parameters for them.
                if (job.Operation != JobOperation.Clean)
                {
                    foreach (var field in job.Fields)
                    {
                        // Parameters are unique by name: when a name appears more than once,
                        // across fields or foreign fields, the first one's value is used.
                        if (!command.Parameters.Contains(field.Name))
                            command.Parameters.Add(GenerateParameter(field));
                    }
                }

                foreach (var foreignfield in job.ForeignFields)
                {
                    if (!command.Parameters.Contains(foreignfield.Name))
                        command.Parameters.Add(GenerateParameter(foreignfield));
                }

                return command;
            }

            return null;
        }

        protected virtual void GenerateCommand(BusinessObject businessObject, Job job, List<SqlCommand> commands)
        {
            var command = GenerateCommand(businessObject, job);
            if (command != null) commands.Add(command);
        }

        protected virtual SqlParameter GenerateParameter(MELDADEX.Communication.Core.Models.Field.Field field)
        {
            // The cast carries field.Type's numeric value over to SqlDbType, and the SqlValue
            // comes from SqlValueHelper.GetValue for that same type.
            var parameter = new SqlParameter()
            {
                SqlDbType = (SqlDbType)field.Type,
                ParameterName = field.Name,
                SqlValue = SqlValueHelper.GetValue(field.Type, field.Value)
            };
            return parameter;
        }

        protected virtual SqlParameter GenerateParameter(ForeignField field)
        {
            var parameter = new SqlParameter()
            {
                SqlDbType = (SqlDbType)field.Type,
                ParameterName = field.Name,
                SqlValue = SqlValueHelper.GetValue(field.Type, field.Value)
            };
            return parameter;
        }

        /// <summary>
        /// An operation not listed leaves the text empty, so GenerateCommand returns no command for
        /// that job.
        /// </summary>
        protected virtual string GenerateQuery(BusinessObject businessObject, Job job)
        {
            string sqlCommand = string.Empty;

            switch (job.Operation)
            {
                case JobOperation.Insert:
                    sqlCommand = GenerateInsertQuery(job, false);
                    break;

                case JobOperation.Update:
                    sqlCommand = GenerateUpdateQuery(job, false);
                    break;

                case JobOperation.InsertOrUpdate:
                    sqlCommand = GenerateInsertOrUpdateQuery(job);
                    break;

                case JobOperation.Delete:
                    sqlCommand = GenerateDeleteQuery(job);
                    break;

                case JobOperation.Clean:
                    sqlCommand = GenerateCleanQuery(job);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(sqlCommand))
            {
                // Prepends a SQL line comment naming the operation and the job, such as -- Insert
                // Orders, on its own line ahead of the statement.
                sqlCommand = $"-- {job.Operation} {job.Name}\r\n{sqlCommand}";
            }

            return sqlCommand;
        }

        protected virtual string GenerateInsertQuery(Job job, bool isInCombinationQuery = false)
        {
            var fields = new List<string>();
            var fieldsValues = new List<string>();

            foreach (var field in job.Fields)
            {
                if (!field.IgnoreForInsert)
                {
                    if (!(job.IsForwardedJob && field.IsPrimaryKey))
                    {
                        fields.Add("[" + field.Name + "]");

                        if (string.IsNullOrWhiteSpace(field.CustomSqlQuery))
                        {
                            if (field.Operator == SqlDbOperator.Substract)
                            {
                                fieldsValues.Add("-(@" + field.Name + ")");
                            }
                            else
                            {
                                fieldsValues.Add("@" + field.Name);
                            }
                        }
                        else
                        {
                            if (field.Operator == SqlDbOperator.Substract)
                            {
                                fieldsValues.Add("-(" + field.CustomSqlQuery + ")");
                            }
                            else
                            {
                                fieldsValues.Add(field.CustomSqlQuery ?? "");
                            }
                        }
                    }
                }
            }

            foreach (var foreignField in job.ForeignFields)
            {
                if (!foreignField.IgnoreForInsert)
                {
                    fields.Add("[" + foreignField.Name + "]");

                    if (string.IsNullOrWhiteSpace(foreignField.CustomSqlQuery))
                    {
                        if (foreignField.Operator == SqlDbOperator.Substract)
                        {
                            // The lookup is a single expression (a subquery, a COALESCE or a
                            // default value), so a plain minus in front negates it.
                            fieldsValues.Add("-" + GetForeignQuery(foreignField, job.IsForwardedJob));
                        }
                        else
                        {
                            fieldsValues.Add(GetForeignQuery(foreignField, job.IsForwardedJob));
                        }
                    }
                    else
                    {
                        if (foreignField.Operator == SqlDbOperator.Substract)
                        {
                            fieldsValues.Add("-(" + foreignField.CustomSqlQuery + ")");
                        }
                        else
                        {
                            fieldsValues.Add(foreignField.CustomSqlQuery ?? "");
                        }
                    }
                }
            }

            // When every field is ignored for insert there is nothing to insert and no command is
            // built.
            if (!fields.Any() && !fieldsValues.Any()) return string.Empty;

            // The bare INSERT is for GenerateInsertOrUpdateQuery, which does its own existence
            // check. On its own, the insert is guarded by IF NOT EXISTS on the sync-key match, so
            // an existing row is left as it is. With no sync-key fields the where clause is empty,
            // and the insert then runs only into an empty table.
            if (isInCombinationQuery)
            {
                return $" INSERT INTO [{job.Table}] ({ string.Join(", ", fields)}) VALUES ({string.Join(", ", fieldsValues)})";
            }
            else
            {
                string where = GenerateWhereClauseForInsertOrUpdate(job);

                return $" IF NOT EXISTS(SELECT 1 FROM [{job.Table}] WITH (NOLOCK) {where})\r\n" +
                    $"                    INSERT INTO [{job.Table}] ({ string.Join(", ", fields)}) VALUES ({string.Join(", ", fieldsValues)})";
            }
        }

        protected virtual string GenerateUpdateQuery(Job job, bool isInCombinationQuery = false)
        {
            var fields = new List<string>();

            string where = GenerateWhereClause(job);

            foreach (var field in job.Fields)
            {
                if (!field.IsPrimaryKey && !field.IgnoreForUpdate)
                {
                    if (string.IsNullOrWhiteSpace(field.CustomSqlQuery))
                    {
                        fields.Add($"[{field.Name}] {SqlValueHelper.GetOperator(field.Operator)} @{field.Name}");
                    }
                    else
                    {
                        fields.Add($"[{field.Name}] {SqlValueHelper.GetOperator(field.Operator)} {field.CustomSqlQuery ?? ""}");
                    }
                }
            }

            foreach (var foreignField in job.ForeignFields)
            {
                if (!foreignField.IgnoreForUpdate)
                {
                    if (string.IsNullOrWhiteSpace(foreignField.CustomSqlQuery))
                    {
                        fields.Add($"[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {GetForeignQuery(foreignField, job.IsForwardedJob)}");
                    }
                    else
                    {
                        fields.Add($"[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {foreignField.CustomSqlQuery}");
                    }
                }
            }

            if (!fields.Any()) return string.Empty;
            if (isInCombinationQuery)
            {
                return $" UPDATE [{job.Table}] SET {string.Join(", ", fields)}  {where}";
            }
            else
            {
                // The existence check uses the insert/update where clause, whose foreign keys fall
                // back to default values and use each field's operator. The UPDATE itself filters
                // with GenerateWhereClause, whose foreign keys have no default.
                string whereInsert = GenerateWhereClauseForInsertOrUpdate(job);

                return $"IF EXISTS(SELECT 1 FROM [{job.Table}] WITH (NOLOCK) { whereInsert })\r\n                UPDATE [{job.Table}] SET {string.Join(", ", fields)} {where}";
            }
        }

        protected virtual string GenerateInsertOrUpdateQuery(Job job)
        {
            var insertQuery = GenerateInsertQuery(job, true);
            var updateQuery = GenerateUpdateQuery(job, true);

            // Both halves must have content: if either the insert or the update is empty, the job
            // gets no command at all.
            if (string.IsNullOrWhiteSpace(insertQuery) || string.IsNullOrWhiteSpace(updateQuery)) return string.Empty;

            // The existence check and the UPDATE use the same where clause, so the update branch
            // is taken when that clause matches a row.
            var where = GenerateWhereClause(job);

            return $"\r\n                        IF EXISTS(SELECT 1 FROM [{job.Table}] WITH (NOLOCK) {where})\r\n                            {updateQuery}" +
                $"\r\n                        ELSE\r\n                            {insertQuery}";
        }

        protected virtual string GenerateDeleteQuery(Job job)
        {
            // The rows to delete are chosen by the sync-key fields, matched as in the
            // insert/update where clause.
            return $"DELETE [{job.Table}] {GenerateWhereClauseForDelete(job)}";
        }

        protected virtual string GenerateCleanQuery(Job linkedJob)
        {
            var foreignField = linkedJob.ForeignFields.FirstOrDefault();
            if (foreignField == null) return string.Empty;

            string returnValue = foreignField.ReferenceReturn;
            // As in GetForeignQuery, a non-forwarded job reads ReferenceDestination when it is
            // set.
            if (!linkedJob.IsForwardedJob && !string.IsNullOrWhiteSpace(foreignField.ReferenceDestination))
            {
                returnValue = foreignField.ReferenceDestination;
            }

            return $"DELETE FROM [{linkedJob.Table}] WHERE [{foreignField.Name}] = (SELECT TOP (1) [{returnValue}] FROM [{foreignField.ReferenceTable}] WITH (NOLOCK) WHERE {foreignField.ReferenceColumn} = @{foreignField.Name})";
        }

        protected virtual string GenerateWhereClause(Job job)
        {
            string where = " WHERE ";
            var fields = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{field.Name}] = @{field.Name}");
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{foreignField.Name}] = {GetForeignQuery(foreignField, job.IsForwardedJob, false)}");
            }

            var whereClause = string.Join(" AND ", fields);
            if (string.IsNullOrWhiteSpace(whereClause)) return string.Empty;

            return $"{where}{whereClause}";
        }

        protected virtual string GetForeignQuery(ForeignField foreignField, bool isForwarded)
        {
            // The two-argument overload wraps the lookup in a COALESCE with the field's default
            // value.
            return this.GetForeignQuery(foreignField, isForwarded, true);
        }
        protected virtual string GetForeignQuery(ForeignField foreignField, bool isForwarded, bool useDefaultCoalesce)
        {
            // A blank value needs no lookup: SqlValueHelper's default for the field is used on its
            // own.
            if (string.IsNullOrWhiteSpace(foreignField.Value))
            {
                return SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue);
            }

            // With alternates, the lookups come first and their defaults after, both in list
            // order, all keyed by the same @Name. COALESCE(main, alt1, default, altDefault1) takes
            // the first lookup that finds a value, else the first non-null default. This branch
            // always returns ReferenceReturn and ignores isForwarded and useDefaultCoalesce.
            if (foreignField.Coalesce != null && foreignField.Coalesce.Count > 0)
            {
                // Substract negates inside each subquery, so each lookup carries its own sign.
                var substractOperator = (foreignField.Operator == SqlDbOperator.Substract) ? "-" : string.Empty;
                var iff = new List<string> { $"(SELECT TOP (1) {substractOperator}[{foreignField.ReferenceReturn}] FROM [{foreignField.ReferenceTable}] AS A WITH (NOLOCK) WHERE A.[{foreignField.ReferenceColumn}] =  @{foreignField.Name})" };
                var elses = new List<string> { SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue) };

                foreach (var item in foreignField.Coalesce)
                {
                    substractOperator = (item.Operator == SqlDbOperator.Substract) ? "-" : string.Empty;
                    iff.Add($"(SELECT TOP (1) {substractOperator}[{item.ReferenceReturn}] FROM [{item.ReferenceTable}] AS A WITH (NOLOCK) WHERE A.[{item.ReferenceColumn}] =  @{foreignField.Name})");
                    elses.Add(SqlValueHelper.GetDefaultValue(item.ForeignType, item.DefaultValue));
                }

                return $"COALESCE({string.Join(",", iff)}, {string.Join(",", elses)})";
            }
            else
            {
                string returnValue = foreignField.ReferenceReturn;
                if (!isForwarded && !string.IsNullOrWhiteSpace(foreignField.ReferenceDestination))
                {
                    returnValue = foreignField.ReferenceDestination;
                }

                // Without the default, a missing reference row gives NULL. An = comparison with
                // NULL matches no row, so a where clause from GenerateWhereClause then selects
                // nothing.
                if (useDefaultCoalesce)
                {
                    return $" COALESCE((SELECT TOP (1) [{returnValue}] FROM [{foreignField.ReferenceTable}] WITH (NOLOCK) WHERE [{foreignField.ReferenceColumn}] = @{foreignField.Name}), {SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue)}) ";
                }
                else
                {
                    return $" (SELECT TOP (1) [{returnValue}] FROM [{foreignField.ReferenceTable}] WITH (NOLOCK) WHERE [{foreignField.ReferenceColumn}] = @{foreignField.Name})";
                }
            }
        }

        protected virtual bool OnValidate(ForeignField foreignField)
        {
            return true;
        }

        protected virtual bool OnValidate(Field field)
        {
            return true;
        }

        protected virtual bool OnValidate(Job job)
        {
            return true;
        }

        /// <summary>
        /// Batch mode applies only when the business object asks for it and every job, with all its
        /// linked jobs, is an Update or InsertOrUpdate; otherwise null sends the caller back to one
        /// command per job.
        /// </summary>
        protected virtual List<MELDADEXBoCommand> OnGenerateBoCommand(BusinessObject businessObject)
        {
            if (!businessObject.BatchMode)
            {
                return null;
            }

            if (!businessObject.Jobs.All(IsUpdateOnly))
            {
                return null;
            }

            var jobs = ExpandJobs(businessObject);
            if (jobs == null || jobs.Count == 0) return null;

            var commands = new Dictionary<string, MELDADEXBoCommand>();

            // Jobs whose name is unique keep their ordinary command. Jobs sharing a name are
            // merged into one command whose DataTable holds a row per job, so three Orders updates
            // give one command with three rows.
            foreach (var job in jobs.Where(o => o.Operation == JobOperation.Update || o.Operation == JobOperation.InsertOrUpdate))
            {
                // Counting over the whole expanded list means linked jobs with the same name merge
                // as well.
                if (jobs.Count(o => o.Name == job.Name) <= 1)
                {
                    commands.Add(job.Name, new MELDADEXBoCommand(GenerateCommand(businessObject, job)));
                }
                else
                {
                    // The first job of a name builds the query and the table schema; every job of
                    // that name, the first one included, then adds its row.
                    if (!commands.ContainsKey(job.Name))
                    {
                        var rawQuery = BuildBoCommandUpdateQuery(job);

                        // An empty query skips the job without storing the name, so the next job
                        // of that name tries to build the command again.
                        if (string.IsNullOrWhiteSpace(rawQuery)) continue;

                        var command = new MELDADEXBoCommand(job, rawQuery)
                        {
                            Data = BuildDataSchema(job, true)
                        };

                        commands.Add(job.Name, command);
                    }

                    var table = commands[job.Name].Data;
                    var row = table.NewRow();

                    // Each field name must be a column of the first job's schema; null values
                    // become DBNull, the value DataTable uses for missing data.
                    foreach (var field in job.Fields)
                    {
                        if (field.Value == null)
                            row[field.Name] = DBNull.Value;
                        else
                            row[field.Name] = field.Value;
                    }

                    foreach (var field in job.ForeignFields)
                    {
                        if (field.Value == null)
                            row[field.Name] = DBNull.Value;
                        else
                            row[field.Name] = field.Value;
                    }

                    table.Rows.Add(row);
                }
            }

            // One command per distinct job name.
            return commands.Values.ToList();
        }

        /// <summary>
        /// Adds one column per field, then one per foreign field, typed by SqlValueHelper.GetType.
        /// A column is read-only when its field is ignored for the operation the table is built
        /// for, so update batches mark IgnoreForUpdate fields.
        /// </summary>
        protected virtual DataTable BuildDataSchema(Job job, bool forUpdate = false, bool forInsert = false)
        {
            var table = new DataTable(job.Table);

            foreach (var field in job.Fields)
            {
                table.Columns.Add(new DataColumn()
                {
                    ColumnName = field.Name,
                    DataType = SqlValueHelper.GetType(field.Type),
                    ReadOnly = (forUpdate && field.IgnoreForUpdate) || (forInsert && field.IgnoreForInsert)
                });
            }

            foreach (var field in job.ForeignFields)
            {
                table.Columns.Add(new DataColumn()
                {
                    ColumnName = field.Name,
                    DataType = SqlValueHelper.GetType(field.Type),
                    ReadOnly = (forUpdate && field.IgnoreForUpdate) || (forInsert && field.IgnoreForInsert)
                });
            }

            return table;
        }

        #endregion

        #region Overridables

        protected virtual void OnDispose()
        {
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Checks linked jobs recursively; a null LinkedJobs counts as having none.
        /// </summary>
        private static bool IsUpdateOnly(Job job)
        {
            return (job.Operation == JobOperation.Update || job.Operation == JobOperation.InsertOrUpdate)
                && (job.LinkedJobs == null || job.LinkedJobs.All(IsUpdateOnly));
        }

        /// <summary>
        /// Builds the batch UPDATE: P is the target table and T the rows of the batch, joined on
        /// the sync keys. Sync key Code and field Qty give UPDATE P SET P.[Qty] &lt;op&gt; T.[Qty]
        /// FROM Orders AS P INNER JOIN {0} AS T ON P.[Code] &lt;op&gt; T.[Code];, where &lt;op&gt;
        /// is SqlValueHelper's operator for the field.
        /// </summary>
        private string BuildBoCommandUpdateQuery(Job job)
        {
            var fields = new List<string>();
            var where = new List<string>();

            // A job's CustomBulkUpdateQuery replaces the generated text as it stands.
            if (!string.IsNullOrWhiteSpace(job.CustomBulkUpdateQuery))
            {
                return job.CustomBulkUpdateQuery ?? "";
            }

            foreach (var field in job.Fields)
            {
                if (field.IsSyncKey)
                {
                    where.Add($"P.[{field.Name}] {SqlValueHelper.GetOperator(field.Operator)} T.[{field.Name}]");
                }

                if (!field.IsPrimaryKey && !field.IgnoreForUpdate)
                {
                    fields.Add($"P.[{field.Name}] {SqlValueHelper.GetOperator(field.Operator)} T.[{field.Name}]");
                }
            }

            foreach (var foreignField in job.ForeignFields)
            {
                if (foreignField.IsSyncKey)
                {
                    where.Add($"P.[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {GetForeignQuery(foreignField, job.IsForwardedJob).Replace("@", "T.")}");
                }

                if (!foreignField.IgnoreForUpdate)
                {
                    fields.Add($"P.[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {GetForeignQuery(foreignField, job.IsForwardedJob).Replace("@", "T.")}");
                }
            }

            if (!fields.Any()) return string.Empty;

            // The doubled braces leave a literal {0} in the text, a composite-format slot standing
            // where the joined source named T goes.
            return $"UPDATE P SET {string.Join(", ", fields)} FROM {job.Table} AS P INNER JOIN {{0}} AS T ON {string.Join(" AND ", where)};";
        }

        /// <summary>
        /// Unlike GenerateWhereClause, foreign sync keys here use each field's operator and the
        /// lookup with its default, so a missing reference row compares against the default value
        /// instead of NULL.
        /// </summary>
        private string GenerateWhereClauseForInsertOrUpdate(Job job)
        {
            string where = " WHERE ";
            var fields = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{field.Name}] = @{field.Name}");
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {GetForeignQuery(foreignField, job.IsForwardedJob)}");
            }

            var whereClause = string.Join(" AND ", fields);
            if (string.IsNullOrWhiteSpace(whereClause)) return string.Empty;

            return $"{where}{whereClause}";
        }

        /// <summary>
        /// Builds the same text as GenerateWhereClauseForInsertOrUpdate.
        /// </summary>
        private string GenerateWhereClauseForDelete(Job job)
        {
            string where = " WHERE ";
            var fields = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{field.Name}] = @{field.Name}");
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                fields.Add($"[{foreignField.Name}] {SqlValueHelper.GetOperator(foreignField.Operator)} {GetForeignQuery(foreignField, job.IsForwardedJob)}");
            }

            var whereClause = string.Join(" AND ", fields);
            if (string.IsNullOrWhiteSpace(whereClause)) return string.Empty;

            return $"{where}{whereClause}";
        }

        #endregion
    }
}
