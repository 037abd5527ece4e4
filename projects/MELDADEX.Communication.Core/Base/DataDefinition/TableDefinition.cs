/*
 * Describes one table's metadata: its name, links from its columns to reference tables, columns
 * skipped on insert or update, sync keys and linked jobs. TableRelationships keeps relationships
 * in a dictionary keyed by Column, so each column holds at most one relationship, and adding
 * another for the same column replaces it.
 */
using System;
using System.Collections.Generic;

namespace MELDADEX.Communication.Core.Base.DataDefinition
{
    public abstract class TableDefinition
    {
        /// <summary>
        /// Abstract, so each subclass supplies the name that DataDefinition.AddTable uses as its
        /// lookup key.
        /// </summary>
        public abstract string TableName { get; protected set; }

        public TableRelationships Relationships { get; protected set; }

        public string[] IgnoredInsertedColumns { get; protected set; }
        public string[] IgnoredUpdatedColumns { get; protected set; }
        public string[] SyncKeys { get; protected set; }
        public string[] LinkedJobs { get; protected set; }
    }

    public struct TableRelationship
    {
        /// <summary>
        /// Uses referenceReturn as the only reference column, so ("ClientId", "Client", "Id") gives
        /// ReferenceColumns of just "Id".
        /// </summary>
        public TableRelationship(string column, string referenceTable, string referenceReturn) 
            : this(column, referenceTable, referenceReturn, new[] { referenceReturn })
        {
        }   
        public TableRelationship(string column, string referenceTable, string referenceReturn, params string[] referenceColumns)
        {
            Column = column;
            ReferenceTable = referenceTable;
            ReferenceReturn = referenceReturn;
            ReferenceColumns = referenceColumns;
        }

        public string Column { get; set; }
        public string ReferenceTable { get; set; }
        public string[] ReferenceColumns { get; set; }
        public string ReferenceReturn { get; set; }
    }

    public class TableRelationships : ICollection<TableRelationship>
    {
        readonly Dictionary<string, TableRelationship> relationships = new Dictionary<string, TableRelationship>();

        public TableRelationship this[string column]
        {
            get
            {
                // Throws KeyNotFoundException for a column with no relationship; call
                // Contains(string) first when unsure.
                return relationships[column];
            }
        }

        public int Count => relationships.Count;

        public bool IsReadOnly => false;

        public void Add(TableRelationship item)
        {
            // Indexer assignment overwrites any entry for the same Column instead of throwing.
            relationships[item.Column] = item;
        }
        public void Clear()
        {
            relationships.Clear();
        }
        /// <summary>
        /// Matches by Column alone, so a relationship on that column is removed even if its other
        /// fields differ.
        /// </summary>
        public bool Remove(TableRelationship item)
        {
            return relationships.Remove(item.Column);
        }
        public void CopyTo(TableRelationship[] array, int arrayIndex)
        {
            relationships.Values.CopyTo(array, arrayIndex);
        }
        public bool Contains(TableRelationship item)
        {
            return relationships.ContainsKey(item.Column);
        }
        public bool Contains(string column)
        {
            return relationships.ContainsKey(column);
        }
        
        public IEnumerator<TableRelationship> GetEnumerator()
        {
            return relationships.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
