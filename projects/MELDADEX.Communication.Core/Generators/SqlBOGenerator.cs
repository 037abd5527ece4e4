/*
 * Turns SQL SELECT strings into jobs. Each query is validated and normalised, its * is replaced by
 * the template's columns, and each row read becomes a job through the reader-based MapJob
 * overload. Foreign fields are resolved inside the same SELECT by subqueries that return the
 * referenced value as an FK_ column next to the raw column. Item and Kit lookups of a fixed shape
 * are rewritten into join queries, and an EntryID custom select of a known form is rewrapped in
 * COALESCE. Linked and prerequisite jobs are fetched with generated single-table SELECTs, which
 * GetJobParameters routes back to the job reading that table.
 */
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace MELDADEX.Communication.Core.Generators
{
    public class SqlBOGenerator : BOGenerator
    {
        /// <summary>
        /// Group 1 is the column list, group 2 the bracketed table and group 3 the WHERE clause,
        /// and a closing semicolon is required. "SELECT * FROM [Item] WHERE [ID] = 1;" gives group
        /// 2 "Item".
        /// </summary>
        private static readonly Regex SelectedTableRegex = new(@"SELECT (.+?) FROM \[(.+?)\] WHERE (.+?);");

        public SqlBOGenerator(SqlConnection connection)
        {
            Connection = connection;
        }

        public SqlBOGenerator(SqlTransaction transaction)
        {
            Transaction = transaction;
            // Commands run on the transaction's own connection so that they join that transaction.
            Connection = Transaction.Connection;
        }

        public SqlConnection Connection { get; }

        /// <summary>
        /// This is null when the generator is built from a bare connection. Commands then run
        /// outside any transaction, because the null is copied onto each SqlCommand.
        /// </summary>
        public SqlTransaction Transaction { get; }

        /// <summary>
        /// Instead of parsing the string we will create the sql-select stmt on the fly
        /// </summary>
        protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
        {
            // We manually do poor-man database normalization to build more robust transaction jobs and avoid foriegn key errors.
            // Usually MapJob maps a template into a job by requesting the mapped values and returning them in parameters.
            // However given some templates like Item, GetItem requests will fail as the foreign key mapper wont find the values
            // within the database unless an Item exists with the given foreign keys.
            // To get around this we basically have to route around the first step and use the custom sql query provided in the template.
            // All items with the below are of type Item get
            if ((template != null) && template.Name.Equals("Item") && template.Fields.Count == 2 && template.Fields[0].Name.Equals("ID") && template.Fields[1].Name.Equals("SyncGuid") && model.ToString().Contains("SELECT * FROM [Item] WHERE [SyncGuid] ="))
            {
                // Create a modified partial sql query which will return the requested item and its parent guid (FK)
                using SqlDataReader reader = new SqlCommand(model.ToString().Replace("SELECT * FROM [Item] WHERE [SyncGuid] =",
                    "SELECT i.[ID], i.[SyncGuid], p.[SyncGuid] AS FK_ParentItem, i.[ParentItem] FROM [Item] i WITH(NOLOCK) " +
                    "LEFT JOIN [Item] p WITH(NOLOCK) ON i.[ParentItem] = p.[ID] " +
                    "WHERE i.[SyncGuid] ="),
                    Connection) { Transaction = Transaction }
                    .ExecuteReader();
                // Each joined row already carries the parent's SyncGuid as FK_ParentItem. The LEFT
                // JOIN keeps items that have no parent; their FK_ParentItem is null.
                while (reader.Read())
                {
                    yield return MapJob(template, reader);
                }
                // Ends here so that the generic rebuilt query below does not run a second time.
                yield break;
            }

            // All items with the below are of type Kit get
            if ((template != null) && template.Name.Equals("Kit") && template.Fields.Count == 3 && template.Fields[0].Name.Equals("ID") && template.Fields[1].Name.Equals("Quantity") &&
                template.Fields[2].Name.Equals("SyncGuid") && model.ToString().Contains("SELECT * FROM [Kit] WHERE [KitItemID] ="))
            {
                // Create a modified partial sql query which will return the requested kit and its FK (Item.SyncGuid) values
                using SqlDataReader reader = new SqlCommand(model.ToString().Replace("SELECT * FROM [Kit] WHERE [KitItemID] =",
                    "SELECT k.ID, k.Quantity, k.SyncGuid, i1.SyncGuid AS FK_KitItemID, k.KitItemID, i2.SyncGuid AS FK_ComponentItemID, k.ComponentItemID " +
                    "FROM Kit k WITH(NOLOCK)" +
                    "LEFT JOIN Item i1 WITH(NOLOCK) ON k.KitItemID = i1.ID " +
                    "LEFT JOIN Item i2 WITH(NOLOCK) ON k.ComponentItemID = i2.ID " +
                    "WHERE k.KitItemID ="),
                    Connection) { Transaction = Transaction }
                    .ExecuteReader();
                // Rows carry both Item SyncGuids, FK_KitItemID and FK_ComponentItemID, next to the
                // raw IDs. The LEFT JOINs keep kits whose items cannot be found.
                while (reader.Read())
                {
                    yield return MapJob(template, reader);
                }
                yield break;
            }

            // Generic path: * becomes the template's column list. Because the method is an
            // iterator, nothing executes until the caller enumerates, and the reader is disposed
            // when enumeration ends or is abandoned.
            using (SqlDataReader reader = new SqlCommand(RebuildQuery(model.ToString(), template), Connection) { Transaction = Transaction }.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return MapJob(template, reader);
                }
            }
        }

        protected override IEnumerable<object> GetJobParameters(Job job, object[] parameters)
        {
            // Regex matche connot be used for matching FROM table, we have to do a substringer.
            foreach (string query in parameters.OfType<string>())
            {
                // OfType skips parameters that are not strings. A regex match compares its
                // captured table with job.Table. Queries the regex cannot parse fall back to
                // reading the table name by substring.
                Match match = SelectedTableRegex.Match(query);
                if (!SelectedTableRegex.IsMatch(query))
                {
                    var tableName = GetTableNameFromQuery(query);
                    if (!string.IsNullOrWhiteSpace(tableName) && tableName == job.Table)
                    {
                        yield return query;
                    }
                }
                if (GetTableName(match) == job.Table)
                {
                    yield return query;
                }
            }
        }

        protected override object[] GetLinkedParams(Job resultJob, JobCollection linkedJobs, IEnumerable<JobTemplate> jobTemplates, object[] parameters)
        {
            var result = new List<string>();
            foreach (Job linkedJob in linkedJobs)
            {
                // Templates are found by job name, but the error reports the table.
                JobTemplate template = jobTemplates.FirstOrDefault(o => o.Name == linkedJob.Name);

                if (template == null)
                {
                    throw new Exception($"Cannot find template for table \"{linkedJob.Table}\"");
                }

                // Only the first foreign field that references the result table is used for
                // filtering.
                var linkField = template.ForeignFields.FirstOrDefault(o => o.ReferenceTable == resultJob.Table);
                if (linkField == null)
                {
                    throw new Exception($"Cannot find the link between for \"{resultJob.Table}\" and \"{linkedJob.Table}\"");
                }

                var returnField = resultJob.Fields.FirstOrDefault(o => o.Name == linkField.ReferenceReturn)?.Value;
                if (string.IsNullOrWhiteSpace(returnField))
                {
                    throw new Exception($"The primary key \"{resultJob.Table}\".\"{linkField.ReferenceColumn}\" is empty");
                }
                // Example: a result Item whose ID field holds 42, linked to a Kit template whose
                // KitItemID references Item through ID, gives "SELECT * FROM [Kit] WHERE
                // [KitItemID] = '…';". That is the prefix MapJob's Kit branch looks for.
                string query = $"SELECT * FROM [{linkedJob.Table}] WHERE [{linkField.Name}] = '{SqlValueHelper.QualifyStringValueForQuery(returnField)}';";
                result.Add(query);
            }
            return result.ToArray();
        }

        /// <summary>
        /// When a Prerequisite jobs is mocked we need to create a SQLSelect.
        /// </summary>
        /// <param name="prerequisite"></param>
        /// <returns></returns>
        protected override object[] GetPrerequisiteParam(Prerequisite prerequisite)
        {
            // A null Value becomes an empty string before qualification. A prerequisite on
            // Item.SyncGuid produces the "SELECT * FROM [Item] WHERE [SyncGuid] =" text that
            // MapJob's Item branch recognises.
            string query = $"SELECT * FROM [{prerequisite.Table}] WHERE [{prerequisite.Column}] = '{SqlValueHelper.QualifyStringValueForQuery(prerequisite.Value?.ToString() ?? string.Empty)}';";
            return new object[] { query };
        }

        protected override bool ValidateParameters(params object[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                string parameter = parameters[i]?.ToString();
                if (string.IsNullOrWhiteSpace(parameter))
                {
                    throw new Exception("Parameter cannot be null or empty.");
                }

                // Queries with this lock hint skip normalisation and the SELECT check entirely.
                if (parameter.Contains("WITH (NOLOCK)"))
                {
                    continue;
                }

                // "SELECT * FROM [Item]" becomes "SELECT * FROM [Item] WHERE 1=1", then gains a
                // semicolon below. Each change is written back into the caller's array.
                if (!parameter.Contains("WHERE"))
                {
                    parameter = parameter.TrimEnd().TrimEnd(';') + " WHERE 1=1";
                    parameters[i] = parameter;
                }

                if (!parameter.EndsWith(";"))
                {
                    parameter += ";";
                    parameters[i] = parameter;
                }

                // The regex needs a bracketed table directly before WHERE and a final semicolon,
                // so "SELECT * FROM Item WHERE 1=1;" throws here.
                if (!SelectedTableRegex.IsMatch(parameter))
                {
                    throw new Exception($"The query \"{parameter}\" is not a SELECT query");
                }
            }
            // The method either returns true or throws; it has no false result.
            return true;
        }

        /// <summary>
        /// Get the Table Name from a Query that has multiple tables
        /// </summary>
        /// <param name="query">The select query</param>
        /// <returns></returns>
        private static string GetTableNameFromQuery(string query)
        {
            // If WHERE is absent, the end of the text without a trailing semicolon is used
            // instead.
            int fromIndex = query.IndexOf("FROM") + 4;
            int whereIndex = query.IndexOf("WHERE");
            if (whereIndex < 0)
            {
                whereIndex = query.TrimEnd().TrimEnd(';').Length;
            }

            // Stripping runs in order: " [dbo].[Item] WITH (NOLOCK) " loses "[dbo]", then the
            // brackets, then the dot, then the hint, and is trimmed to "Item".
            return query[fromIndex..whereIndex]
                .Replace("[dbo]", string.Empty)
                .Replace("[", string.Empty)
                .Replace("]", string.Empty)
                .Replace(".", string.Empty)
                .Replace("WITH (NOLOCK)", string.Empty)
                .Trim();
        }

        /// <summary>
        /// Get the table name from a given Regex.Match that has its groupements
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        protected static string GetTableName(Match match)
        {
            // Group 2 is the table name inside the brackets.
            return match.Groups[2].Value;
        }

        protected static string RebuildQuery(string query, JobTemplate template)
        {
            // Add array of fields
            string sqlFields = string.Join(", ", template.Fields
                .Select(o => GetFieldQuery(o, template.Table))
                .Concat(template.ForeignFields.Select(o => GetFieldQuery(o, template.Table))));

            // Only the first * is replaced: with fields ID and Name, "SELECT * FROM [Item] WHERE
            // ..." becomes "SELECT [ID], [Name] FROM [Item] WHERE ...". A * later in the query is
            // left alone.
            return new Regex(@"\*").Replace(query, m => sqlFields, 1);
        }

        /// <summary>
        /// Plain fields are selected by bare bracketed name, not qualified by table.
        /// </summary>
        protected static string GetFieldQuery(Models.Field.Field field, string sourceTable)
        {
            return $"[{field.Name}]";
        }

        private static string NormalizeSqlQuery(string sql)
        {
            // Convert to lowercase for case-insensitive comparison
            var normalized = sql.ToLower();
            // Replace unnecessary whitespace
            normalized = Regex.Replace(normalized, @"\s+", " ").Trim();
            // Text that differs only in case or whitespace compares equal, so "SELECT\n\t  [x]"
            // and "select [x]" both give "select [x]".
            return normalized;
        }

        private static bool IsExistCustomSqlQueryModified(string sql, out string customSelectQueryModified)
        {
            // Recognises two known CASE selects for EntryID by comparing their normalised text.
            // Either one is replaced by the lock-hinted form wrapped in COALESCE with a fixed
            // literal, so FK_EntryID takes that literal instead of NULL when no CASE branch or row
            // matches.
            customSelectQueryModified = string.Empty;
            // Normalize the SQL query
            sql = NormalizeSqlQuery(sql);

            // Define normalized versions of the constants
            string CUST_SELECT_QUERY_VERSION_1 = NormalizeSqlQuery(@"(SELECT
									CASE 
										WHEN [POD_OrderEntry].[EntryType] = 1 THEN
											(SELECT TOP(1) [Syncguid] FROM [ItemClass] WITH (NOLOCK) WHERE [ItemClass].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 2 THEN
											(SELECT TOP(1) [Syncguid] FROM [Item] WITH (NOLOCK) WHERE [Item].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 3 THEN
											(SELECT TOP(1) [Syncguid] FROM [POA_Charge] WITH (NOLOCK) WHERE [POA_Charge].[ID] = [POD_OrderEntry].[EntryID])
									END) AS [FK_EntryID],
									[EntryID]");
            if (sql.Equals(CUST_SELECT_QUERY_VERSION_1))
            {
                // Only the comparison is normalised, so the replacement keeps its own case and
                // layout.
                customSelectQueryModified = $@"COALESCE((SELECT
									CASE 
										WHEN [POD_OrderEntry].[EntryType] = 1 THEN
											(SELECT TOP(1) [Syncguid] FROM [ItemClass] WITH (NOLOCK) WHERE [ItemClass].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 2 THEN
											(SELECT TOP(1) [Syncguid] FROM [Item] WITH (NOLOCK) WHERE [Item].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 3 THEN
											(SELECT TOP(1) [Syncguid] FROM [POA_Charge] WITH (NOLOCK) WHERE [POA_Charge].[ID] = [POD_OrderEntry].[EntryID])
									END), '00000000-0000-0000-0000-000000000000') AS [FK_EntryID],
									[EntryID]";
                return true;
            }

            // This second form has no lock hints; its replacement adds them.
            string CUST_SELECT_QUERY_VERSION_2 = NormalizeSqlQuery(@"(SELECT
									CASE 
										WHEN [POD_OrderEntry].[EntryType] = 1 THEN
											(SELECT TOP(1) [Syncguid] FROM [ItemClass] WHERE [ItemClass].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 2 THEN
											(SELECT TOP(1) [Syncguid] FROM [Item] WHERE [Item].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 3 THEN
											(SELECT TOP(1) [Syncguid] FROM [POA_Charge] WHERE [POA_Charge].[ID] = [POD_OrderEntry].[EntryID])
									END) AS [FK_EntryID],
									[EntryID]");
            if (sql.Equals(CUST_SELECT_QUERY_VERSION_2))
            {
                customSelectQueryModified = $@"COALESCE((SELECT
									CASE 
										WHEN [POD_OrderEntry].[EntryType] = 1 THEN
											(SELECT TOP(1) [Syncguid] FROM [ItemClass] WITH (NOLOCK) WHERE [ItemClass].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 2 THEN
											(SELECT TOP(1) [Syncguid] FROM [Item] WITH (NOLOCK) WHERE [Item].[ID] = [POD_OrderEntry].[EntryID])
										WHEN [POD_OrderEntry].[EntryType] = 3 THEN
											(SELECT TOP(1) [Syncguid] FROM [POA_Charge] WITH (NOLOCK) WHERE [POA_Charge].[ID] = [POD_OrderEntry].[EntryID])
									END), '00000000-0000-0000-0000-000000000000') AS [FK_EntryID],
									[EntryID]";
                return true;
            }
            // Any other text leaves the out value empty and the select unchanged.
            return false;
        }

        protected static string GetFieldQuery(ForeignField foreignField, string sourceTable)
        {
            // A custom select is used before Coalesce, and Coalesce before the same-column
            // shortcut. Each other branch returns an FK_ alias plus the raw column.
            if (!string.IsNullOrEmpty(foreignField.CustomSelectQuery))
            {
                if (foreignField.Name.Equals("EntryID"))
                {
                    string customSelectQueryModified = string.Empty;
                    // The COALESCE check stops a second wrap. The assignment changes the
                    // template's ForeignField itself, so later rebuilds reuse the rewritten select
                    // directly.
                    if ((!foreignField.CustomSelectQuery.Contains("COALESCE")) && IsExistCustomSqlQueryModified(foreignField.CustomSelectQuery, out customSelectQueryModified))
                    {
                        foreignField.CustomSelectQuery = customSelectQueryModified;
                    }
                }
                return foreignField.CustomSelectQuery;
            }

            if (foreignField.Coalesce != null && foreignField.Coalesce.Count > 0)
            {
                var list = new List<string>();
                // The primary lookup goes first, then each alternate in order. All of them compare
                // against the same source column, foreignField.Name.
                list.Add($"(SELECT TOP (1) [{foreignField.ReferenceColumn}] FROM [{foreignField.ReferenceTable}] AS A WITH(NOLOCK) WHERE A.[{foreignField.ReferenceReturn}] {SqlValueHelper.GetOperator(foreignField.Operator)} [{sourceTable}].[{foreignField.Name}])");
                foreach (var coalesceField in foreignField.Coalesce)
                {
                    list.Add($"(SELECT TOP (1) [{coalesceField.ReferenceColumn}] FROM [{coalesceField.ReferenceTable}] AS A WITH(NOLOCK) WHERE A.[{coalesceField.ReferenceReturn}] {SqlValueHelper.GetOperator(coalesceField.Operator)} [{sourceTable}].[{foreignField.Name}])");
                }
                // COALESCE returns the first lookup that is not null. The raw column follows it,
                // qualified by the source table.
                return $"COALESCE({string.Join(",", list)}) AS [FK_{foreignField.Name}], [{sourceTable}].[{foreignField.Name}]";
            }
            else if (foreignField.ReferenceColumn == foreignField.ReferenceReturn)
            {
                // When the referenced and returned columns are the same, the stored value already
                // is the wanted value, so it is aliased as FK_ without a lookup.
                return $"[{foreignField.Name}], [{foreignField.Name}] AS [FK_{foreignField.Name}]";
            }
            // Example: Name ParentItem, ReferenceTable Item, ReferenceColumn SyncGuid,
            // ReferenceReturn ID, and an operator giving "=". This yields "(SELECT TOP (1)
            // [SyncGuid] FROM [Item] AS A WITH(NOLOCK) WHERE A.[ID] = [Item].[ParentItem]) AS
            // [FK_ParentItem], [Item].[ParentItem]".
            return $"(SELECT TOP (1) [{foreignField.ReferenceColumn}] FROM [{foreignField.ReferenceTable}] AS A WITH(NOLOCK) WHERE A.[{foreignField.ReferenceReturn}] {SqlValueHelper.GetOperator(foreignField.Operator)} [{sourceTable}].[{foreignField.Name}]) AS [FK_{foreignField.Name}], [{sourceTable}].[{foreignField.Name}]";
        }
    }
}
