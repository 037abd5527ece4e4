/*
 * Abstract base holding shared check parameters: store id, date range, sync-all flag and table
 * name.
 */
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public abstract class CheckerModel
{
    public int StoreId { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public bool SyncAll { get; set; }
    public string TableName { get; set; }
}
