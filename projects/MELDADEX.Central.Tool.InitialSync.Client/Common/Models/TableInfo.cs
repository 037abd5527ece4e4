/*
 * Describes one table the initial sync matches between store and central: which rows belong to the
 * store, the columns that identify a row on both sides (CompareColumns, SyncGuid always last), and
 * the optional queries that replace the default page query, join and feedback query.
 */
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.InitialSync.Common.Models
{
    public class TableInfo
    {
        public TableInfo(string tableName, params string[] keyColumns)
        {
            TableName = tableName;
            CompareColumns = keyColumns.Append("SyncGuid").ToList();
        }

        public string TableName { get; set; }
        /// <summary>Tables with a higher number are synced when the run asks for a version up to it.</summary>
        public int VersionNumber { get; set; } = 1;
        public bool HasStoreId { get; set; }
        /// <summary>Rows of StoreID 0 (shared by all stores) belong to the store as well.</summary>
        public bool IncludeDefaultStoreID { get; set; }
        public List<string> CompareColumns { get; set; }
        public string GetQuery { get; set; }
        public string JoinQuery { get; set; }
        public string FeedBackGetQuery { get; set; }
        public string FeedBackUpdateQuery { get; set; }
    }
}
