/*
 * Holds a subclass's table definitions keyed by table name. The subclass fills them through
 * AddTable during construction, and callers then enumerate them, test for a name or look one up.
 */
using System.Collections.Generic;

namespace MELDADEX.Communication.Core.Base.DataDefinition
{
    public abstract class DataDefinition
    {
        Dictionary<string, TableDefinition> tablesDict = new Dictionary<string, TableDefinition>();

        public DataDefinition()
        {
            // Runs before any derived constructor body, so overrides must not rely on state that
            // body sets.
            OnInitializeTables();
        }

        public IEnumerable<TableDefinition> Tables
        {
            get
            {
                return tablesDict.Values;
            }
        }
        public bool HasTable(string tableName)
        {
            return tablesDict.ContainsKey(tableName);
        }
        public TableDefinition GetTable(string tableName)
        {
            return OnGetTable(tableName);
        }

        protected abstract void OnInitializeTables();
        protected void AddTable(TableDefinition table)
        {
            tablesDict[table.TableName] = table;
        }
        protected virtual TableDefinition OnGetTable(string tableName)
        {
            return tablesDict[tableName];
        }
    }
}
