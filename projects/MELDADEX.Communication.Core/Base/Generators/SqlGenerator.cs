/*
 * Turns a business object's jobs into SQL Server commands. GenerateBoCommand first tries the batch
 * path in OnGenerateBoCommand. That path builds one set-based UPDATE and a DataTable of rows for
 * each repeated job name; otherwise GenerateCommand expands linked jobs, optionally reorders them,
 * and builds one parameterised SqlCommand per accepted job. Query text is assembled by string
 * concatenation from field metadata, while field values travel as SqlParameters named after the
 * fields. Generation changes the Job and field objects in place (sync keys, filtered field
 * collections, rewritten EntryID subqueries), so later steps see those changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Enums;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Core.Base.Generators
{
    /// <summary>
    /// Implements ISqlGenerator with default behaviour only; it declares no abstract members, so a
    /// subclass may override just the hooks it needs (OnValidate, OnGenerateBoCommand, OnDispose or
    /// any Generate step).
    /// </summary>
    public abstract class SqlGenerator : ISqlGenerator
    {
        /// <summary>
        /// Returns the batch commands when the hook produces any; a null or empty hook result means
        /// batching does not apply, and each SqlCommand from the standard path is then wrapped
        /// one-to-one.
        /// </summary>
        public List<MELDADEXBoCommand> GenerateBoCommand(BusinessObject businessObject)
        {
            var result = OnGenerateBoCommand(businessObject);

            if (result == null || result.Count == 0)
            {
                result = GenerateCommand(businessObject).Select(o => new MELDADEXBoCommand(o)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Collects into a fresh list, so a business object without jobs yields an empty list
        /// rather than null.
        /// </summary>
        public List<SqlCommand> GenerateCommand(BusinessObject businessObject)
        {
            var result = new List<SqlCommand>();
            GenerateCommands(businessObject, result);
            return result;
        }

        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// The public Validate overloads only forward to the protected OnValidate hooks; a false
        /// result drops the job or field inside GenerateCommand.
        /// </summary>
        public bool Validate(Job job)
        {
            return OnValidate(job);
        }

        public bool Validate(Models.Field.Field field)
        {
            return OnValidate(field);
        }

        public bool Validate(Models.Field.ForeignField foreignField)
        {
            return OnValidate(foreignField);
        }

        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Expands linked jobs, then emits commands either in expanded order or, when
        /// AllowReorderJobs is set, in ascending order of a dependency score; jobs whose generation
        /// yields null add nothing.
        /// </summary>
        protected virtual void GenerateCommands(BusinessObject businessObject, List<SqlCommand> commands)
        {
            var jobs = ExpandJobs(businessObject);
            
            if (jobs == null || jobs.Count == 0)
            {
                return;
            }
            
            //order jobs related Table
            if (businessObject.AllowReorderJobs)
            {
                // Each job's score starts at 0, and every key in its RelatedJobs gains that job's
                // score plus one, so related jobs sort after the job naming them. Example: A
                // relates to B and B relates to C; A stays 0, B becomes 1, then C becomes 2,
                // giving A, B, C. Scores accumulate, so a job named by jobs scored 0 and 1 ends at
                // 1 + 2 = 3. A job that gains score after it was processed does not pass the
                // increase on.
                var i = 0;
                var points = new Dictionary<string, int>();   
                for (; i < jobs.Count; i++)
                {
                    var job = jobs[i];

                    if (!points.ContainsKey(job.SyncKey))
                    {
                        points.Add(job.SyncKey, 0);
                    }

                    foreach (var syncKey in job.RelatedJobs)
                    {
                        if (string.IsNullOrWhiteSpace(syncKey)) continue;

                        if (!points.ContainsKey(syncKey))
                        {
                            points.Add(syncKey, 0);
                        }

                        points[syncKey] += points[job.SyncKey] + 1;
                    }
                }

                // OrderBy is stable, so jobs with equal scores keep their expanded order; every
                // job's SyncKey was added to points above, so the lookup always finds it.
                foreach (var job in jobs.OrderBy(o => points[o.SyncKey]))
                {
                    GenerateCommand(businessObject, job, commands);
                }
            }
            else
            {
                foreach (var job in jobs)
                {
                    GenerateCommand(businessObject, job, commands);

                }
            }
        }

        /// <summary>
        /// Flattens linked jobs into the list directly after their parent. Because inserted jobs
        /// are visited by the same loop, nesting expands depth-first: A linking B and C, with B
        /// linking D, becomes A, B, D, C. Jobs are modified in place: blank SyncKeys get a new
        /// GUID, and each parent's RelatedJobs is extended with its linked jobs' keys on every
        /// call.
        /// </summary>
        protected virtual List<Job> ExpandJobs(BusinessObject businessObject)
        {
            var result = businessObject.Jobs.ToList();

            if (result == null || result.Count == 0)
            {
                return new List<Job>();
            }

            for (var i = 0; i < result.Count; i++)
            {
                var job = result[i];

                // The SyncKey identifies the job in the reordering scores, so it must be set
                // before any RelatedJobs entry refers to it.
                if (string.IsNullOrWhiteSpace(job.SyncKey))
                {
                    job.SyncKey = Guid.NewGuid().ToString();
                }

                if (job.LinkedJobs != null && job.LinkedJobs.Count > 0)
                {
                    // Linked keys are filled before they are copied into RelatedJobs, so no blank
                    // key is recorded there.
                    foreach (var linkedJob in job.LinkedJobs.Where(o => string.IsNullOrWhiteSpace(o.SyncKey)))
                    {
                        linkedJob.SyncKey = Guid.NewGuid().ToString();
                    }

                    job.RelatedJobs.AddRange(job.LinkedJobs.Select(o => o.SyncKey));
                    result.InsertRange(i + 1, job.LinkedJobs);
                }
            }

            return result;
        }

        /// <summary>
        /// A failed validation or empty query text yields null, which callers treat as no command.
        /// Before the query is built the job is changed in place: it inherits IsForwardedJob from
        /// the business object, and fields rejected by the hooks are removed so neither the text
        /// nor the parameters mention them.
        /// </summary>
        protected virtual SqlCommand GenerateCommand(BusinessObject businessObject, Job job)
        {
            if (!Validate(job))
            {
                return null;
            }

            var sqlCommand = new SqlCommand();

            // IsForwardedJob must be set before GenerateQuery because it decides whether primary
            // keys are inserted and which reference column foreign lookups return.
            job.IsForwardedJob = businessObject.IsForwardedJob;
            job.Fields = new Models.Field.FieldCollection(job.Fields.Where(o => Validate(o)));
            job.ForeignFields = new Models.Field.ForeignFieldCollection(job.ForeignFields.Where(o => Validate(o)));

            sqlCommand.CommandText = GenerateQuery(businessObject, job);

            if (!string.IsNullOrWhiteSpace(sqlCommand.CommandText))
            {
                // Clean queries reference only the first foreign field's parameter, so plain field
                // values are not attached for them.
                if (job.Operation != JobOperation.Clean)
                {
                    foreach (var field in job.Fields)
                    {
                        // Parameters are deduplicated by name; when a field and a foreign field
                        // share a name, the plain field's parameter is added first and is the one
                        // kept.
                        if (!sqlCommand.Parameters.Contains(field.Name))
                        {
                            sqlCommand.Parameters.Add(GenerateParameter(field));
                        }
                    }
                }

                foreach (var foreignField in job.ForeignFields)
                {
                    if (!sqlCommand.Parameters.Contains(foreignField.Name))
                    {
                        sqlCommand.Parameters.Add(GenerateParameter(foreignField));
                    }
                }

                return sqlCommand;
            }

            return null;
        }

        /// <summary>
        /// Adds only non-null results, so the collected list contains no nulls.
        /// </summary>
        protected virtual void GenerateCommand(BusinessObject businessObject, Job job, List<SqlCommand> commands)
        {
            var command = GenerateCommand(businessObject, job);

            if (command != null)
            {
                commands.Add(command);
            }
        }

        protected virtual SqlParameter GenerateParameter(Models.Field.Field field)
        {
            return new SqlParameter
            {
                SqlDbType = field.Type,
                ParameterName = field.Name,
                SqlValue = SqlValueHelper.GetValue(field.Type, field.Value)
            };
        }

        /// <summary>
        /// The value of a foreign field's parameter is the key that the lookup subqueries match
        /// against ReferenceColumn, not the value stored in the column.
        /// </summary>
        protected virtual SqlParameter GenerateParameter(Models.Field.ForeignField field)
        {
            return new SqlParameter
            {
                SqlDbType = field.Type,
                ParameterName = field.Name,
                SqlValue = SqlValueHelper.GetValue(field.Type, field.Value)
            };
        }

        /// <summary>
        /// Operations without a case leave the query empty, so GenerateCommand returns null for
        /// them. A non-empty query gets a leading T-SQL comment line naming the operation and job,
        /// e.g. "-- Insert Orders" followed by CRLF, which does not change what executes.
        /// </summary>
        protected virtual string GenerateQuery(BusinessObject businessObject, Job job)
        {
            var query = string.Empty;

            switch (job.Operation)
            {
                case JobOperation.Insert:
                    query = GenerateInsertQuery(job);
                    break;
                case JobOperation.Update:
                    query = GenerateUpdateQuery(job);
                    break;
                case JobOperation.Delete:
                    query = GenerateDeleteQuery(job);
                    break;
                case JobOperation.InsertOrUpdate:
                    query = GenerateInsertOrUpdateQuery(job);
                    break;
                case JobOperation.Clean:
                    query = GenerateCleanQuery(job);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                query = string.Format("-- {0} {1}\r\n", job.Operation, job.Name) + query;
            }

            return query;
        }

        /// <summary>
        /// Builds matching column and value lists; both always grow together, so the empty check
        /// means no insertable column. In combination mode the bare INSERT is returned for
        /// GenerateInsertOrUpdateQuery to wrap; standalone, it is guarded by IF NOT EXISTS on the
        /// sync-key clause.
        /// </summary>
        protected virtual string GenerateInsertQuery(Job job, bool isInCombinationQuery = false)
        {
            var columns = new List<string>();
            var values = new List<string>();
            var customSqlQueryModified = string.Empty;

            foreach (var field in job.Fields)
            {
                if(field.IgnoreForInsert)continue;
                // Forwarded jobs never write primary key columns on insert.
                if (job.IsForwardedJob && field.IsPrimaryKey) continue;

                columns.Add("[" + field.Name + "]");

                if (string.IsNullOrWhiteSpace(field.CustomSqlQuery))
                {
                    // Subtract negates the inserted value, since there is no existing value to
                    // subtract from: a value of 5 is stored as -5.
                    if (field.Operator == SqlDbOperator.Subtract)
                    {
                        values.Add("-(@" + field.Name + ")");
                    }
                    else
                    {
                        values.Add("@" + field.Name);
                    }
                }
                else
                {
                    // An EntryID custom query that matches one of the known CASE lookups is
                    // wrapped in COALESCE(..., 0), so an unresolved entry stores 0 instead of
                    // NULL. The rewrite is written back to the field, and the COALESCE test stops
                    // it being applied twice when the update builder later sees the same field.
                    if (field.Name.Equals("EntryID") && !field.CustomSqlQuery.Contains("COALESCE") && IsExistCustomSqlQueryModified(field.CustomSqlQuery, out customSqlQueryModified))
                    {
                        field.CustomSqlQuery = customSqlQueryModified;
                    }

                    if (field.Operator == SqlDbOperator.Subtract)
                    {
                        values.Add("-(" + field.CustomSqlQuery + ")");
                    }
                    else
                    {
                        values.Add(field.CustomSqlQuery ?? "");
                    }
                }
            }

            // Foreign columns get their value from the lookup expression built by GetForeignQuery
            // instead of a direct parameter.
            foreach (var foreignField in job.ForeignFields)
            {
                if(foreignField.IgnoreForInsert)continue;

                columns.Add("[" + foreignField.Name + "]");

                if (string.IsNullOrWhiteSpace(foreignField.CustomSqlQuery))
                {
                    if (foreignField.Operator == SqlDbOperator.Subtract)
                    {
                        values.Add("-" + GetForeignQuery(foreignField, job.IsForwardedJob));
                    }
                    else
                    {
                        values.Add(GetForeignQuery(foreignField, job.IsForwardedJob));
                    }
                }
                else
                {
                    if (foreignField.Name.Equals("EntryID") && !foreignField.CustomSqlQuery.Contains("COALESCE") && IsExistCustomSqlQueryModified(foreignField.CustomSqlQuery, out customSqlQueryModified))
                    {
                        foreignField.CustomSqlQuery = customSqlQueryModified;
                    }

                    if (foreignField.Operator == SqlDbOperator.Subtract)
                    {
                        values.Add("-(" + foreignField.CustomSqlQuery + ")");
                    }
                    else
                    {
                        values.Add(foreignField.CustomSqlQuery ?? "");
                    }
                }
            }

            if ((columns == null || columns.Count == 0) && (values == null || values.Count == 0))
            {
                return string.Empty;
            }

            if (isInCombinationQuery)
            {
                return " INSERT INTO [" + job.Table + "] (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
            }

            // With no sync-key fields this clause is empty, and the existence test then only asks
            // whether the table holds any row at all.
            var whereClause = GenerateWhereClauseForInsertOrUpdate(job);
            return " IF NOT EXISTS(SELECT 1 FROM [" + job.Table + "] WITH (NOLOCK) " + whereClause + ")\r\n" +
                   "                    INSERT INTO [" + job.Table + "] (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
        }

        /// <summary>
        /// Lowercases and collapses every whitespace run to one space so layout and case don't
        /// affect comparison: "(SELECT\n   CASE" becomes "(select case".
        /// </summary>
        private string NormalizeSqlQuery(string sql)
        {
            return Regex.Replace(sql.ToLower(), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Recognises two fixed EntryID lookups, with and without NOLOCK hints, and returns the
        /// matched form wrapped in COALESCE(..., 0). The output is the normalised lowercase text,
        /// not the caller's original, and only exact matches after normalisation count; any other
        /// query leaves customSqlQueryModified empty and returns false.
        /// </summary>
        private bool IsExistCustomSqlQueryModified(string sql, out string customSqlQueryModified)
        {
            customSqlQueryModified = string.Empty;
            sql = NormalizeSqlQuery(sql);

            var customSqlQuery = NormalizeSqlQuery(@"(SELECT
                                                            CASE 
	                                                            WHEN @EntryType = 1 THEN
		                                                            (SELECT TOP(1) [ID] FROM [ItemClass] WITH (NOLOCK) WHERE [ItemClass].[Syncguid] = @EntryID)
	                                                            WHEN @EntryType = 2 THEN
		                                                            (SELECT TOP(1) [ID] FROM [Item] WITH (NOLOCK) WHERE [Item].[Syncguid] = @EntryID)
	                                                            WHEN @EntryType = 3 THEN
		                                                            (SELECT TOP(1) [ID] FROM [POA_Charge] WITH (NOLOCK) WHERE [POA_Charge].[Syncguid] = @EntryID)
                                                            END)");

            if (sql.Equals(customSqlQuery))
            {
                customSqlQueryModified = "COALESCE(" + customSqlQuery + ", 0)";
                return true;
            }

            customSqlQuery = NormalizeSqlQuery(@"(SELECT
									CASE 
										WHEN @EntryType = 1 THEN
											(SELECT TOP(1) [ID] FROM [ItemClass] WHERE [ItemClass].[Syncguid] = @EntryID)
										WHEN @EntryType = 2 THEN
											(SELECT TOP(1) [ID] FROM [Item] WHERE [Item].[Syncguid] = @EntryID)
										WHEN @EntryType = 3 THEN
											(SELECT TOP(1) [ID] FROM [POA_Charge] WHERE [POA_Charge].[Syncguid] = @EntryID)
									END)");
            if (sql.Equals(customSqlQuery))
            {
                customSqlQueryModified = "COALESCE(" + customSqlQuery + ", 0)";
                return true;
            }

            return false;
        }

        protected virtual string GenerateUpdateQuery(Job job, bool isInCombinationQuery = false)
        {
            var fields = new List<string>();
            var customSqlQueryModified = string.Empty;

            // The UPDATE's own filter compares foreign sync keys with the bare lookup, while the
            // standalone existence test below uses the default-coalesced form, so the two can
            // differ when a lookup finds no row.
            var whereClause = GenerateWhereClause(job);

            foreach (var field in job.Fields)
            {
                if (field.IsPrimaryKey || field.IgnoreForUpdate) continue;

                if (string.IsNullOrWhiteSpace(field.CustomSqlQuery))
                {
                    fields.Add("[" + field.Name + "] " + SqlValueHelper.GetOperator(field.Operator) + " @" + field.Name);
                }
                else
                {
                    if (field.Name.Equals("EntryID") && !field.CustomSqlQuery.Contains("COALESCE") && IsExistCustomSqlQueryModified(field.CustomSqlQuery, out customSqlQueryModified))
                    {
                        field.CustomSqlQuery = customSqlQueryModified;
                    }

                    fields.Add("[" + field.Name + "] " + SqlValueHelper.GetOperator(field.Operator) + " " + field.CustomSqlQuery);
                }
            }

            // Unlike plain fields, foreign fields are not skipped for being primary keys.
            foreach (var foreignField in job.ForeignFields)
            {
                if(foreignField.IgnoreForUpdate) continue;

                if (string.IsNullOrWhiteSpace(foreignField.CustomSqlQuery))
                {
                    fields.Add("[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " + GetForeignQuery(foreignField, job.IsForwardedJob));
                }
                else
                {
                    if (foreignField.Name.Equals("EntryID") && !foreignField.CustomSqlQuery.Contains("COALESCE") && IsExistCustomSqlQueryModified(foreignField.CustomSqlQuery, out customSqlQueryModified))
                    {
                        foreignField.CustomSqlQuery = customSqlQueryModified;
                    }

                    fields.Add("[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " + foreignField.CustomSqlQuery);
                }
            }

            if (fields == null || fields.Count == 0)
            {
                return string.Empty;
            }

            if (isInCombinationQuery)
            {
                return " UPDATE [" + job.Table + "] SET " + string.Join(", ", fields) + "  " + whereClause;
            }

            var whereClauseForInsertOrUpdate = GenerateWhereClauseForInsertOrUpdate(job);

            return "IF EXISTS(SELECT 1 FROM [" + job.Table + "] WITH (NOLOCK) " + whereClauseForInsertOrUpdate + ")\r\n" +
                   "                UPDATE [" + job.Table + "] SET " + string.Join(", ", fields) + " " + whereClause;
        }

        /// <summary>
        /// Builds the insert first so any EntryID rewrite it stores on the fields is already
        /// present when the update is built. If either half is empty, nothing is generated rather
        /// than a one-sided statement. The existence test uses the same WHERE clause as the update,
        /// so the branch taken agrees with the rows the update filters on.
        /// </summary>
        protected virtual string GenerateInsertOrUpdateQuery(Job job)
        {
            var insertQuery = GenerateInsertQuery(job, true);
            var updateQuery = GenerateUpdateQuery(job, true);

            if (string.IsNullOrWhiteSpace(insertQuery) || string.IsNullOrWhiteSpace(updateQuery))
            {
                return string.Empty;
            }

            var whereClause = GenerateWhereClause(job);

            return "\r\n" +
                "                        IF EXISTS(SELECT 1 FROM [" + job.Table + "] WITH (NOLOCK) " + whereClause + ")\r\n" +
                "                            " + updateQuery + "\r\n" +
                "                        ELSE\r\n" +
                "                            " + insertQuery;
        }

        /// <summary>
        /// With no sync-key fields the WHERE clause is empty and the DELETE has no filter, so it
        /// applies to every row of the table.
        /// </summary>
        protected virtual string GenerateDeleteQuery(Job job)
        {
            return "DELETE [" + job.Table + "] " + GenerateWhereClauseForDelete(job);
        }

        protected virtual string GenerateCleanQuery(Job linkedJob)
        {
            var firstForeignKey = linkedJob.ForeignFields.FirstOrDefault();
            if (firstForeignKey == null)
            {
                return string.Empty;
            }

            var returnColumn = firstForeignKey.ReferenceReturn;

            if (!linkedJob.IsForwardedJob && !string.IsNullOrWhiteSpace(firstForeignKey.ReferenceDestination))
            {
                returnColumn = firstForeignKey.ReferenceDestination;
            }

            return "DELETE FROM [" + linkedJob.Table + "] WHERE [" + firstForeignKey.Name +
                   "] = (SELECT TOP (1) [" + returnColumn + "] FROM [" + firstForeignKey.ReferenceTable + "] WITH (NOLOCK) WHERE " + firstForeignKey.ReferenceColumn + " = @" + firstForeignKey.Name + ")";
        }

        /// <summary>
        /// Joins equality tests on each sync-key field with AND and returns empty, not a bare "
        /// WHERE ", when there are none. Foreign sync keys use the lookup without a default, so
        /// under default ANSI_NULLS an unmatched lookup compares with NULL and matches no row.
        /// </summary>
        protected virtual string GenerateWhereClause(Job job)
        {
            var whereClause = " WHERE ";

            var conditions = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + field.Name + "] = @" + field.Name);
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + foreignField.Name + "] = " + GetForeignQuery(foreignField, job.IsForwardedJob, useDefaultCoalesce: false));
            }

            var conditionStr = string.Join(" AND ", conditions);
            if (string.IsNullOrWhiteSpace(conditionStr))
            {
                return string.Empty;
            }

            return whereClause + conditionStr;
        }

        /// <summary>
        /// Float columns from the batch source are read through COALESCE, e.g. "T.[Qty]" becomes
        /// "COALESCE(T.[Qty], 0)", so a NULL source value sets 0; other types pass through
        /// unchanged.
        /// </summary>
        protected virtual string GetFieldQuery(Models.Field.Field field, string tableAlias)
        {
            if (field.Type == SqlDbType.Float)
            {
                return "COALESCE(" + tableAlias + ".[" + field.Name + "], 0)";
            }

            return tableAlias + ".[" + field.Name + "]";
        }

        /// <summary>
        /// Wraps the lookup with the field's default value.
        /// </summary>
        protected virtual string GetForeignQuery(Models.Field.ForeignField foreignField, bool isForwarded)
        {
            return this.GetForeignQuery(foreignField, isForwarded, true);
        }

        /// <summary>
        /// Builds the SQL expression that turns the foreign field's parameter into a referenced
        /// column value, in three shapes. A blank Value skips any lookup and yields only the
        /// default literal from SqlValueHelper. A Coalesce list yields COALESCE over the main
        /// lookup, each alternative lookup and then all their defaults. Otherwise it is a single
        /// TOP (1) lookup, wrapped with the default when useDefaultCoalesce is true.
        /// </summary>
        protected virtual string GetForeignQuery(Models.Field.ForeignField foreignField, bool isForwarded, bool useDefaultCoalesce)
        {
            if (string.IsNullOrWhiteSpace(foreignField.Value))
            {
                return SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue);
            }

            if (foreignField.Coalesce != null && foreignField.Coalesce.Count > 0)
            {
                // In the coalesce shape the minus sign goes inside each subquery, per lookup, and
                // every alternative is keyed on the same parameter. With one alternative the
                // result is COALESCE((lookup1),(lookup2), d1,d2): the first lookup that finds a
                // non-null value wins, otherwise the first non-null default.
                var ope = foreignField.Operator == SqlDbOperator.Subtract ? "-" : string.Empty;
                var conditions = new List<string>();
                conditions.Add("(SELECT TOP (1) " + ope + "[" + foreignField.ReferenceReturn + "] FROM [" + foreignField.ReferenceTable + "] AS A WITH (NOLOCK) WHERE A.[" + foreignField.ReferenceColumn + "] =  @" + foreignField.Name + ")");

                var resultValue = new List<string> { SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue) } ;

                foreach (var fieldCoalesce in foreignField.Coalesce)
                {
                    ope = fieldCoalesce.Operator == SqlDbOperator.Subtract ? "-" : string.Empty;
                    conditions.Add("(SELECT TOP (1) " + ope + "[" + fieldCoalesce.ReferenceReturn + "] FROM [" + fieldCoalesce.ReferenceTable + "] AS A WITH (NOLOCK) WHERE A.[" + fieldCoalesce.ReferenceColumn + "] =  @" + foreignField.Name + ")");

                    resultValue.Add(SqlValueHelper.GetDefaultValue(fieldCoalesce.ForeignType, fieldCoalesce.DefaultValue));
                }

                
                return "COALESCE(" + string.Join(",", conditions) + ", " + string.Join(",", resultValue) + ")";
            }

            // ReferenceDestination replaces ReferenceReturn only for non-forwarded jobs; both this
            // choice and useDefaultCoalesce apply only to the single-lookup shape below, not to
            // the coalesce list above.
            var returnColumn = foreignField.ReferenceReturn;

            if (!isForwarded && !string.IsNullOrWhiteSpace(foreignField.ReferenceDestination))
            {
                returnColumn = foreignField.ReferenceDestination;
            }

            if (useDefaultCoalesce)
            {
                // The leading and trailing spaces let callers append the result directly after an
                // operator or minus sign.
                return " COALESCE((SELECT TOP (1) [" + returnColumn + "] FROM [" + foreignField.ReferenceTable + "] WITH (NOLOCK) WHERE [" + foreignField.ReferenceColumn + "] = @" + foreignField.Name + "), " +
                   SqlValueHelper.GetDefaultValue(foreignField.ForeignType, foreignField.DefaultValue) + ") ";
            }

            return " (SELECT TOP (1) [" + returnColumn + "] FROM [" + foreignField.ReferenceTable + "] WITH (NOLOCK) WHERE [" + foreignField.ReferenceColumn + "] = @" + foreignField.Name + ")";            
        }

        /// <summary>
        /// Validation hooks accept everything by default; overriding one to return false removes
        /// that job or field wherever GenerateCommand is used.
        /// </summary>
        protected virtual bool OnValidate(Models.Field.ForeignField foreignField)
        {
            return true;
        }

        protected virtual bool OnValidate(Models.Field.Field field)
        {
            return true;
        }

        protected virtual bool OnValidate(Job job)
        {
            return true;
        }

        /// <summary>
        /// Batch path, used only in BatchMode when every job and, recursively, every linked job is
        /// Update or InsertOrUpdate; otherwise null hands control to the per-job path. A job name
        /// that occurs once after expansion gets an ordinary parameterised command. A repeated name
        /// gets one shared command whose text and schema come from the first such job, and whose
        /// DataTable receives one row for each job.
        /// </summary>
        protected virtual List<MELDADEXBoCommand> OnGenerateBoCommand(BusinessObject businessObject)
        {
            if (!businessObject.BatchMode)
            {
                return null;
            }

            var isAllUpdateOrInsertOrUpdate = businessObject.Jobs.All(IsUpdateOnly);

            if (!isAllUpdateOrInsertOrUpdate)
            {
                return null; //Batch Update only supports for all Job are update type, if Job type is insert then it will return null for standard SQL command
            }

            var jobs = ExpandJobs(businessObject);

            if (jobs == null || jobs.Count == 0)
            {
                return null;
            }

            var result = new Dictionary<string, MELDADEXBoCommand>();
            foreach (var job in jobs.Where(o => o.Operation == JobOperation.Update || o.Operation == JobOperation.InsertOrUpdate))
            {
                // Counted over the expanded list, so linked jobs with the same name count too.
                // Example: three jobs named Stock give one command with three rows, while a single
                // Price job gets its own SqlCommand.
                var jobCountTheSameTable = jobs.Count(o => o.Name == job.Name);

                // If batchMode of business object is turned on, then any linked table will be executed by standard order execute with parameter (no temporary table here)
                if (jobCountTheSameTable <= 1)
                {
                    // This branch goes through GenerateCommand, and so through the validation
                    // hooks and field filtering.
                    result.Add(job.Name, new MELDADEXBoCommand(GenerateCommand(businessObject, job)));
                    continue;
                }

                //init MELDADEXBoCommand
                if (!result.ContainsKey(job.Name))
                {
                    // If the first job of a name yields no text, nothing is stored, so the next
                    // job with that name tries again.
                    var commandTxt = BuildBoCommandUpdateQuery(job);
                    if (string.IsNullOrWhiteSpace(commandTxt))
                    {
                        continue;
                    }

                    // BuildDataSchema with forUpdate marks IgnoreForUpdate columns read-only in
                    // the shared table.
                    var bo = new MELDADEXBoCommand(job, commandTxt) { Data = BuildDataSchema(job, forUpdate: true) };
                    result.Add(job.Name, bo);
                }

                var dataTable = result[job.Name].Data;

                // Standard DataRow, it's will be asigned into DataTable
                var dataRow = dataTable.NewRow();
                // Fields absent from the first job's schema are skipped, so a later job cannot add
                // columns; a null value is stored as DBNull, and others are converted with the
                // same SqlValueHelper.GetValue used for parameters.
                foreach (var field in job.Fields)
                {
                    // Avoid sending columns which do not appear in the database
                    if (!dataRow.Table.Columns.Contains(field.Name)) continue;

                    if (field.Value == null)
                    {
                        dataRow[field.Name] = DBNull.Value;
                        continue;
                    }

                    dataRow[field.Name] = SqlValueHelper.GetValue(field.Type, field.Value);
                }

                foreach (var foreignField in job.ForeignFields)
                {
                    // Avoid sending columns which do not appear in the database
                    if (!dataRow.Table.Columns.Contains(foreignField.Name)) continue;

                    if (foreignField.Value == null)
                    {
                        dataRow[foreignField.Name] = DBNull.Value;
                        continue;
                    }

                    dataRow[foreignField.Name] = SqlValueHelper.GetValue(foreignField.Type, foreignField.Value);
                }

                // NewRow only creates a row with the table's schema; it becomes part of the data
                // once added to Rows.
                dataTable.Rows.Add(dataRow);
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Creates one typed column per field and then per foreign field; DataTable.Columns.Add
        /// throws DuplicateNameException if a field and a foreign field share a name. ReadOnly
        /// marks the columns the chosen mode ignores: IgnoreForUpdate ones with forUpdate,
        /// IgnoreForInsert ones with forInsert. Column types come from SqlValueHelper.GetType.
        /// </summary>
        protected virtual DataTable BuildDataSchema(Job job, bool forUpdate = false, bool forInsert = false)
        {
            var dataTable = new DataTable(job.Table);
            foreach (var field in job.Fields)
            {
                dataTable.Columns.Add(new DataColumn
                {
                    ColumnName = field.Name,
                    DataType = SqlValueHelper.GetType(field.Type),
                    ReadOnly = (forUpdate && field.IgnoreForUpdate || forInsert && field.IgnoreForInsert)
                });
            }

            foreach (var foreignField in job.ForeignFields)
            {
                dataTable.Columns.Add(new DataColumn
                {
                    ColumnName = foreignField.Name,
                    DataType = SqlValueHelper.GetType(foreignField.Type),
                    ReadOnly = (forUpdate && foreignField.IgnoreForUpdate || forInsert && foreignField.IgnoreForInsert)
                });
            }

            return dataTable;
        }

        /// <summary>
        /// Recursive: a job qualifies only if it and every job in its linked tree is Update or
        /// InsertOrUpdate; a null LinkedJobs counts as having no links.
        /// </summary>
        private static bool IsUpdateOnly(Job job)
        {
            return (job.Operation == JobOperation.Update || job.Operation == JobOperation.InsertOrUpdate)
                && (job.LinkedJobs == null || job.LinkedJobs.All(IsUpdateOnly));
        }

        /// <summary>
        /// Produces a set-based UPDATE from a source aliased T into the target aliased P, with
        /// "{0}" left in the text for the source table name. A job's CustomBulkUpdateQuery, when
        /// not blank, is returned unchanged instead.
        /// </summary>
        private string BuildBoCommandUpdateQuery(Job job)
        {
            var fields = new List<string>();
            var buildOn = new List<string>();

            if (!string.IsNullOrWhiteSpace(job.CustomBulkUpdateQuery))
            {
                return job.CustomBulkUpdateQuery ?? "";
            }

            foreach (var field in job.Fields)
            {
                // Sync keys join the ON condition before the primary-key skip below, so a primary
                // key that is also a sync key still matches rows but is never set.
                if (field.IsSyncKey)
                {
                    buildOn.Add("P.[" + field.Name + "] " + SqlValueHelper.GetOperator(field.Operator) + " T.[" + field.Name + "]");
                }
                if (field.IsPrimaryKey || field.IgnoreForUpdate) continue;

                fields.Add("P.[" + field.Name + "] " + SqlValueHelper.GetOperator(field.Operator) + " " + GetFieldQuery(field, "T"));
            }

            foreach (var foreignField in job.ForeignFields)
            {
                if(foreignField.IsSyncKey)
                {
                    // Replacing "@" with "T." turns the parameter lookup into a correlated one on
                    // the source column: "WHERE [SyncGuid] = @ItemID" becomes "WHERE [SyncGuid] =
                    // T.ItemID". The shape still depends on this job's Value, and a blank Value
                    // gives only the default literal for every row.
                    buildOn.Add("P.[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " + 
                    GetForeignQuery(foreignField, job.IsForwardedJob).Replace("@","T.") );
                }
                if(foreignField.IgnoreForUpdate) continue;
                
                fields.Add("P.[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " +
                    GetForeignQuery(foreignField, job.IsForwardedJob).Replace("@","T.") );
                
            }

            if (fields == null || fields.Count == 0)
            {
                return string.Empty;
            }

            // Conditional form bulk update: Item - ItemDynamic 
            if(job != null 
                && job.Table.Equals("ItemDynamic") 
                && job.ForeignFields.Count == 1 
                && job.ForeignFields[0].ReferenceTable.Equals("Item"))
                return "UPDATE P SET " + string.Join(", ", fields) + " FROM " + job.Table + " AS P " +
                     "INNER JOIN Item AS I ON I.ID = P.ItemID "+
                     "INNER JOIN {0} AS T ON P.[StoreId] = T.[StoreId] AND I.SyncGuid = T.[ItemID];";

            // In the general case rows are matched on all sync keys joined with AND; the
            // ItemDynamic case above instead joins through Item, matching T.[ItemID] to the item's
            // SyncGuid and T.[StoreId] directly, without buildOn.
            return "UPDATE P SET " + string.Join(", ", fields) + " FROM " + job.Table + " AS P " +
                    "INNER JOIN {0} AS T ON " + string.Join(" AND ", buildOn) + ";";
        }

        /// <summary>
        /// Same as GenerateWhereClause except that foreign sync keys use the field's operator and
        /// the default-coalesced lookup, so an unresolved lookup compares with the default value
        /// instead of NULL.
        /// </summary>
        private string GenerateWhereClauseForInsertOrUpdate(Job job)
        {
            var whereClause = " WHERE ";

            var conditions = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + field.Name + "] = @" + field.Name);
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " + GetForeignQuery(foreignField, job.IsForwardedJob));
            }

            var conditionStr = string.Join(" AND ", conditions);
            if (string.IsNullOrWhiteSpace(conditionStr))
            {
                return string.Empty;
            }

            return whereClause + conditionStr;
        }

        /// <summary>
        /// Produces the same text as GenerateWhereClauseForInsertOrUpdate for a given job; being
        /// private and non-virtual, it does not change when a subclass overrides
        /// GenerateWhereClause.
        /// </summary>
        private string GenerateWhereClauseForDelete(Job job)
        {
            var whereClause = " WHERE ";

            var conditions = new List<string>();

            foreach (var field in job.Fields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + field.Name + "] = @" + field.Name);
            }

            foreach (var foreignField in job.ForeignFields.Where(o => o.IsSyncKey))
            {
                conditions.Add("[" + foreignField.Name + "] " + SqlValueHelper.GetOperator(foreignField.Operator) + " " + GetForeignQuery(foreignField, job.IsForwardedJob));
            }

            var conditionStr = string.Join(" AND ", conditions);
            if (string.IsNullOrWhiteSpace(conditionStr))
            {
                return string.Empty;
            }

            return whereClause + conditionStr;
        }
    }
}
