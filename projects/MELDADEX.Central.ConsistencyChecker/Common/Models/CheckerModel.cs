/*
 * Base check request: a store, a date range, a table name and a SyncAll flag; the generic subclass
 * adds a list of IDs typed by T.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public abstract class CheckerModel
{
    public int StoreId { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public bool SyncAll { get; set; }
    public string TableName { get; set; }
}

public abstract class CheckerModel<T> : CheckerModel
{
    public List<T> IdCollection { get; set; }
}
