/*
 * Asks central for one page of a table: the store's own rows of that page go in DataTable, and
 * central answers them with its SyncGuids.
 */
using System.Data;

namespace MELDADEX.Central.Tool.InitialSync.Common.DTO
{
    public class SyncTableRequest
    {
        public int Version { get; set; }
        public int StoreID { get; set; }
        public string TableName { get; set; }
        public int Page { get; set; }
        public int TotalPage { get; set; }
        public DataTable DataTable { get; set; }
    }
}
