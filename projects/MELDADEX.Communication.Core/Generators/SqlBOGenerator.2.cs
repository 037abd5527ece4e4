/*
 * Turns SQL SELECT strings into jobs for the base generator. Each query is checked and normalised,
 * its * is replaced by the template's column list, and each row read from the connection becomes a
 * job. Linked and prerequisite jobs are fetched with new single-table SELECTs that filter on a
 * foreign-key value. GetJobParameters sends each query back to the job whose table it reads. Every
 * command uses the connection or transaction given at construction.
 */
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MELDADEX.Communication.Core.Generators
{
    public class SqlBOGenerator : BOGenerator
	{
		/// <summary>
		/// Captures the column list, the bracketed table and the WHERE clause, and needs a closing
		/// semicolon; "SELECT * FROM [Item] WHERE [ID] = 1;" gives group 2 "Item".
		/// </summary>
		private static readonly Regex SelectedTableRegex = new Regex(@"SELECT (.+?) FROM \[(.+?)\] WHERE (.+?);");

		public SqlTransaction Transaction { get; }
		public SqlConnection Connection { get; }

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

		protected override IEnumerable<Job> MapJob(JobTemplate template, object model)
		{
			// The method runs lazily: the query executes only when the caller enumerates, and each
			// row is mapped by the reader-based MapJob overload.
			var command = new SqlCommand(RebuildQuery(model.ToString(), template), Connection);

            if (Transaction != null)
            {
                command.Transaction = Transaction;
            }

			using var reader = command.ExecuteReader();

			while (reader.Read())
            {
				yield return MapJob(template, reader);
            }
		}

		protected override IEnumerable<object> GetJobParameters(Job job, object[] parameters)
		{

			// Parameters that are not strings are ignored. Queries the regex cannot parse fall
			// back to reading the table name by substring.
			foreach (string query in parameters.OfType<string>())
			{
				var match = SelectedTableRegex.Match(query);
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
			var queries = new List<string>();
			foreach (var linkedJob in linkedJobs)
			{
				// Each linked job yields one SELECT on its own table. It filters on the first
				// foreign field that points at the result table, compared with the result job's
				// field named by ReferenceReturn. A missing template, link or value throws, so no
				// queries are returned.
				var template = jobTemplates.FirstOrDefault(o => o.Name == linkedJob.Name) ?? throw new Exception($"Cannot find template for table \"{linkedJob.Table}\"");
				var linkField = template.ForeignFields.FirstOrDefault(o => o.ReferenceTable == resultJob.Table) ?? throw new Exception($"Cannot find the link between for \"{resultJob.Table}\" and \"{linkedJob.Table}\"");
				var resultValue = resultJob.Fields.FirstOrDefault(o => o.Name == linkField.ReferenceReturn)?.Value;
				if (string.IsNullOrWhiteSpace(resultValue))
				{
					throw new Exception($"The primary key \"{resultJob.Table}\".\"{linkField.ReferenceColumn}\" is empty");
				}

				var query = $"SELECT * FROM [{linkedJob.Table}] WHERE [{linkField.Name}] = '{resultValue.QualifyStringValueForQuery()}';";
				queries.Add(query);
			}
			return queries.ToArray();
		}

		protected override object[] GetPrerequisiteParam(Prerequisite prerequisite)
		{
			// Quotes are doubled, so O'Brien becomes 'O''Brien'. A null value produces = ''.
			string query = $"SELECT * FROM [{prerequisite.Table}] WHERE [{prerequisite.Column}] = '{prerequisite.Value?.ToString().Replace("'", "''")}';";
			return new object[] { query };
		}

		private static string GetTableNameFromQuery(string query)
		{
			// Takes the text between FROM and WHERE, or up to the end minus a trailing semicolon,
			// then strips the schema, brackets, dots and lock hint; " [dbo].[Item] WITH (NOLOCK) "
			// becomes "Item".
			var startIndex = query.IndexOf("FROM") + 4;
			var endIndex = query.IndexOf("WHERE");
			if (endIndex < 0)
			{
				endIndex = query.TrimEnd().TrimEnd(';').Length;
			}


			var table = query.Substring(startIndex, endIndex - startIndex);

			table = table.Replace("[dbo]", string.Empty)
				.Replace("[", string.Empty)
				.Replace("]", string.Empty)
				.Replace(".", string.Empty)
				.Replace("WITH (NOLOCK)", string.Empty)
				.Trim();
			return table;
		}

		protected static string GetTableName(Match match)
		{
			return match.Groups[2].Value;
		}

		protected static string RebuildQuery(string query, JobTemplate template)
		{
			var queryBuilder = new StringBuilder();
			var fields = template.Fields.Select(o => GetFieldQuery(o, template.Table)).Concat(
				  template.ForeignFields.Select(o => GetFieldQuery(o, template.Table)));

			queryBuilder.Append(string.Join(", ", fields));
			// Only the first * is replaced: "SELECT * FROM [Item] WHERE ..." with fields ID and
			// Name becomes "SELECT [ID], [Name] FROM [Item] WHERE ...".
			return new Regex(@"\*").Replace(query, m => queryBuilder.ToString(), 1);
		}

		protected static string GetFieldQuery(Field field, string sourceTable)
		{
			return $"[{field.Name}]";
		}

		protected static string GetFieldQuery(ForeignField foreignField, string sourceTable)
		{
			// A custom select is used before Coalesce, and Coalesce before the same-column
			// shortcut. Each other branch emits an FK_ alias plus the raw column.
			if (!string.IsNullOrEmpty(foreignField.CustomSelectQuery))
			{
				return foreignField.CustomSelectQuery;
			}

			if (foreignField.Coalesce != null && foreignField.Coalesce.Count > 0)
            {
				var items = new List<string>();
				items.Add($"(SELECT TOP (1) [{foreignField.ReferenceColumn}] FROM [{foreignField.ReferenceTable}] AS A WHERE A.[{foreignField.ReferenceReturn}] {foreignField.Operator.GetOperator()} [{sourceTable}].[{foreignField.Name}])");

				foreach (var item in foreignField.Coalesce)
                {
					items.Add($"(SELECT TOP (1) [{item.ReferenceColumn}] FROM [{item.ReferenceTable}] AS A WHERE A.[{item.ReferenceReturn}] {item.Operator.GetOperator()} [{sourceTable}].[{foreignField.Name}])");
				}
				// COALESCE returns the first lookup that is not null, and all lookups compare
				// against the same source column.
				return $"COALESCE({string.Join(",",  items)}) AS [FK_{foreignField.Name}], [{sourceTable}].[{foreignField.Name}]";
            }

			// When the referenced and returned columns are the same, the stored value already is
			// the wanted value, so it is aliased without a lookup.
			if (foreignField.ReferenceColumn == foreignField.ReferenceReturn)
            {
				return $"[{foreignField.Name}], [{foreignField.Name}] AS [FK_{foreignField.Name}]";
			}
		
            return $"(SELECT TOP (1) [{foreignField.ReferenceColumn}] FROM [{foreignField.ReferenceTable}] AS A WHERE A.[{foreignField.ReferenceReturn}] {foreignField.Operator.GetOperator()} [{sourceTable}].[{foreignField.Name}]) AS [FK_{foreignField.Name}], [{sourceTable}].[{foreignField.Name}]";
		}

		protected override bool ValidateParameters(params object[] parameters)
		{
			for (var i = 0; i < parameters.Length; i++)
			{
				var parameter = parameters[i]?.ToString();
				if (string.IsNullOrWhiteSpace(parameter))
				{
					throw new Exception("Parameter cannot be null or empty.");
				}

				// Queries that carry the lock hint skip normalisation and the SELECT check. Others
				// gain " WHERE 1=1" and a semicolon, written back into the array, so "SELECT *
				// FROM [Item]" becomes "SELECT * FROM [Item] WHERE 1=1;".
				if (!parameter.Contains("WITH (NOLOCK)"))
				{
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

					if (!SelectedTableRegex.IsMatch(parameter))
					{
						throw new Exception($"The query \"{parameter}\" is not a SELECT query");
					}
				}
			}
			return true;
		}
	}
}
