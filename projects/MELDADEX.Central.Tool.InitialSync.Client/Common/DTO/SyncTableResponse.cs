/*
 * Central's answer to one page: the matched rows carrying central's SyncGuid, and the number of
 * rows central holds for the store in that table.
 */
using System.Data;

namespace MELDADEX.Central.Tool.InitialSync.Common.DTO
{
    public class SyncTableResponse
    {
        public DataTable DataTable { get; set; }
        public int TotalRecords { get; set; }
    }
}
