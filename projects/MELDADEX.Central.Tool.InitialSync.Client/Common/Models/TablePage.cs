/*
 * One row of the table summary: the table and its row count (which the sync divides into pages).
 */
namespace MELDADEX.Central.Tool.InitialSync.Common.Models
{
    public class TablePage
    {
        public string TableName { get; set; }
        public int PageCount { get; set; }
    }
}
