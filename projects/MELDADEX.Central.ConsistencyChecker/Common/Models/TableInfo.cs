/*
 * Describes one table for checking: its name, its level, the compared column and that column's
 * type, whether rows carry a store ID, and which column holds a time. The shorter constructors all
 * chain into the five-argument one. For example, new TableInfo("Tax") ends with level 0, column
 * "SyncGuid", type Guid and no store ID. TimeColumn defaults to "Time", and GetQuery starts null
 * because no constructor sets it.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class TableInfo
{
    public TableInfo(string tableName) : this(tableName, 0)
    {
    }

    public TableInfo(string tableName, int level) : this(tableName, level, "SyncGuid", typeof(Guid))
    {
    }

    public TableInfo(string tableName, int level, string compareColumn, Type compareType) : this(tableName, level, compareColumn, compareType, false)
    {
    }

    public TableInfo(string tableName, string compareColumn, Type compareType, bool hasStoreID) : this(tableName,0, compareColumn, compareType, hasStoreID)
    {
    }

    public string TimeColumn { get; set; } = "Time";

    public TableInfo(string tableName, int level, string compareColumn, Type compareType, bool hasStoreID)
    {
        TableName = tableName;
        Level = level;
        CompareColumn = compareColumn;
        CompareType = compareType;
        HasStoreId = hasStoreID;
    }

    public string TableName { get; set; }
    public string CompareColumn { get; set; }
    public Type CompareType { get; set; }
    public int Level { get; set; }
    public bool HasStoreId { get; set; }
    public string GetQuery { get; set; }
}
