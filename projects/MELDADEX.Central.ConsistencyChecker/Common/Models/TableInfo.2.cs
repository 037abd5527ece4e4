/*
 * Holds the settings for one table in the consistency check. Every shorter constructor chains into
 * the five-argument one, which fills in any value left out: level 0, the SyncGuid column of type
 * Guid, and no store ID.
 */
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models
{
    public class TableInfo
    {
        public TableInfo(string tableName)
            : this(tableName, 0) { }
        public TableInfo(string tableName, int level)
            : this(tableName, level, "SyncGuid", typeof(Guid)) { }

        public TableInfo(string tableName, int level, string compareColumn, Type compareType)
            : this(tableName, level, compareColumn, compareType, false) { }

        /// <summary>
        /// This overload sets hasStoreID without taking a level, so the level becomes 0.
        /// </summary>
        public TableInfo(string tableName, string compareColumn, Type compareType, bool hasStoreID)
            : this(tableName, 0, compareColumn, compareType, hasStoreID) { }

        public TableInfo(string tableName, int level, string compareColumn, Type compareType, bool hasStoreID)
        {
            this.TableName = tableName;
            this.Level = level;
            this.CompareColumn = compareColumn;
            this.CompareType = compareType;
            this.HasStoreId = hasStoreID;
        }

        public string TableName { get; set; }
        public string CompareColumn { get; set; }
        public Type CompareType { get; set; }
        public int Level { get; set; }
        public bool HasStoreId { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays "Time" unless assigned afterwards.
        /// </summary>
        public string TimeColumn { get; set; } = "Time";
        /// <summary>
        /// Every constructor leaves this null.
        /// </summary>
        public string GetQuery { get; set; }
    }
}
