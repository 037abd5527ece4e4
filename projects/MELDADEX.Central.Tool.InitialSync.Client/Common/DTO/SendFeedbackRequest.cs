/*
 * Tells central which of its SyncGuids the store now holds, one page at a time; DataTable carries
 * the page that FeedbackQuery reads from the store's staging table.
 */
using System.Data;

namespace MELDADEX.Central.Tool.InitialSync.Common.DTO
{
    public class SendFeedbackRequest
    {
        public int Version { get; set; }
        public int StoreID { get; set; }
        public string TableName { get; set; }
        public int From { get; set; }
        public int TotalPage { get; set; }
        public string FeedbackQuery { get; set; }
        public string LocalTempDatatable { get; set; }
        public DataTable DataTable { get; set; }
    }
}
