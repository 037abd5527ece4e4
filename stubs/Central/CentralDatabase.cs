/*
 * Stands in for the central server's database (the central server is not in this code base): one
 * SQLite file <Catalog>.db in the data folder, made from the central seed schema on first start.
 * Beside the seed tables it keeps its own book: the stores' hub addresses, the packages received
 * from stores, the packages waiting to go to stores, the jobs posted by the consistency checker and
 * the initial-sync feedback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace MELDADEX.Central.Stub
{
    public class CentralDatabase
    {
        private const string OwnTables = @"
CREATE TABLE IF NOT EXISTS CentralStoreLink (StoreID INTEGER PRIMARY KEY, HubUrl TEXT, LastHandshake TEXT);
CREATE TABLE IF NOT EXISTS CentralReceivedPackage (PackageId TEXT NOT NULL, StoreID INTEGER NOT NULL, PackageType INTEGER NOT NULL,
    FromServiceID TEXT, PackageName TEXT, ModuleName TEXT, GroupId TEXT, Package TEXT, ReceivedAt TEXT,
    PRIMARY KEY (PackageId, PackageType));
CREATE TABLE IF NOT EXISTS CentralOutgoingPackage (Seq INTEGER PRIMARY KEY AUTOINCREMENT, PackageId TEXT NOT NULL, StoreID INTEGER NOT NULL,
    PackageType INTEGER NOT NULL, Dto TEXT NOT NULL, Status TEXT NOT NULL, Error TEXT, CreatedAt TEXT, SentAt TEXT);
CREATE TABLE IF NOT EXISTS CentralPostedJob (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Job TEXT, ReceivedAt TEXT);
CREATE TABLE IF NOT EXISTS CentralSyncFeedback (StoreID INTEGER, TableName TEXT, SyncGuid TEXT, ReceivedAt TEXT);";

        private readonly string folder;

        public CentralDatabase(IConfiguration config)
        {
            folder = config["Central:DataFolder"];
            if (string.IsNullOrWhiteSpace(folder)) folder = Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA");
            if (string.IsNullOrWhiteSpace(folder)) folder = Path.Combine(Directory.GetCurrentDirectory(), "sqldata");
            Catalog = string.IsNullOrWhiteSpace(config["Central:Catalog"]) ? "MELDADEXCentral" : config["Central:Catalog"];
            FilePath = Path.Combine(folder, Catalog + ".db");
            SchemaFile = config["Central:SchemaFile"] ?? Path.Combine(AppContext.BaseDirectory, "Schemas", "central.sql");
        }

        public string Catalog { get; }
        public string FilePath { get; }
        public string SchemaFile { get; }

        public static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        public SqliteConnection Open()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, DefaultTimeout = 30 }.ToString());
            connection.Open();
            // The SQL functions the seed schema's defaults call, as the SQL stand-in writes them.
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            // NEWID here gives text: a new GUID in the hyphenated 36-character form, in upper
            // case. SQL Server's NEWID instead gives a uniqueidentifier value. Likewise, GETDATE
            // just above gives the local time as text to the millisecond, where SQL Server's
            // GETDATE gives a datetime value.
            connection.CreateFunction("NEWID", () => Guid.NewGuid().ToString("D").ToUpperInvariant());
            return connection;
        }

        /// <summary>Creates the database from the seed schema when the file is missing, then its own tables.</summary>
        public void EnsureCreated()
        {
            Directory.CreateDirectory(folder);
            bool isNew = !File.Exists(FilePath);
            if (isNew && !File.Exists(SchemaFile))
                throw new FileNotFoundException($"Central seed schema not found: {SchemaFile}");
            using var connection = Open();
            // The seed schema is written with SQL Server type names; SQLite takes them all but (MAX).
            if (isNew) Execute(connection, Regex.Replace(File.ReadAllText(SchemaFile), @"\(\s*max\s*\)", "(-1)", RegexOptions.IgnoreCase));
            Execute(connection, OwnTables);
        }

        #region Generic helpers
        public static int Execute(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            using var command = Command(connection, sql, parameters);
            return command.ExecuteNonQuery();
        }

        public static SqliteCommand Command(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        public static List<T> Column<T>(SqliteConnection connection, string sql, Func<object, T> map, params (string, object)[] parameters)
        {
            var list = new List<T>();
            using var command = Command(connection, sql, parameters);
            using var reader = command.ExecuteReader();
            while (reader.Read()) list.Add(map(reader.GetValue(0)));
            return list;
        }

        /// <summary>The table's name as the database spells it, or null when central has no such table.</summary>
        public static string FindTable(SqliteConnection connection, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return Column(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE", o => (string)o, ("@n", name)).FirstOrDefault();
        }

        /// <summary>Column names of a table found by FindTable.</summary>
        public static List<string> Columns(SqliteConnection connection, string table)
            => Column(connection, $"SELECT name FROM pragma_table_info(@t)", o => (string)o, ("@t", table));

        public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        public static string FindColumn(List<string> columns, string name)
            => columns.FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        #endregion

        #region Stores
        /// <summary>The store's row: found, its key (decompressed when stored compressed) and its Inactive flag.</summary>
        public (bool Found, string Key, bool Inactive) GetStore(int storeId)
        {
            using var connection = Open();
            var columns = Columns(connection, "Store");
            using var command = Command(connection, "SELECT * FROM [Store] WHERE [ID] = @id", ("@id", storeId));
            using var reader = command.ExecuteReader();
            if (!reader.Read()) return (false, null, false);
            string key = FindColumn(columns, "StoreKey") is string k && reader[k] is string s ? s : string.Empty;
            if (ApiCodec.IsCompressed(key)) key = ApiCodec.Decompress(key);
            bool inactive = FindColumn(columns, "Inactive") is string i && reader[i] is long l && l != 0;
            return (true, key, inactive);
        }

        /// <summary>Adds or updates a store row; NOT NULL columns without a default get a neutral value.</summary>
        public void AddStore(int storeId, string key, bool active)
        {
            using var connection = Open();
            var existing = Column(connection, "SELECT COUNT(1) FROM [Store] WHERE [ID] = @id", Convert.ToInt32, ("@id", storeId)).First();
            var info = new List<(string Name, string Type, bool NotNull, bool HasDefault)>();
            using (var command = Command(connection, "SELECT name, type, [notnull], dflt_value FROM pragma_table_info('Store')"))
            using (var reader = command.ExecuteReader())
                while (reader.Read()) info.Add((reader.GetString(0), reader.GetString(1), reader.GetInt64(2) != 0, !reader.IsDBNull(3)));

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["ID"] = storeId, ["StoreKey"] = key };
            if (info.Any(c => c.Name.Equals("Inactive", StringComparison.OrdinalIgnoreCase))) values["Inactive"] = active ? 0 : 1;
            if (info.Any(c => c.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)) && existing == 0) values["Name"] = $"Store {storeId}";
            if (info.Any(c => c.Name.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase)) && existing == 0) values["SyncGuid"] = Guid.NewGuid().ToString().ToUpperInvariant();
            if (!info.Any(c => c.Name.Equals("StoreKey", StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("The central Store table has no StoreKey column.");

            if (existing > 0)
            {
                var sets = values.Keys.Where(k => k != "ID").Select((k, n) => ($"{Quote(k)} = @p{n}", ("@p" + n, values[k]))).ToList();
                Execute(connection, $"UPDATE [Store] SET {string.Join(", ", sets.Select(s => s.Item1))} WHERE [ID] = @id",
                    sets.Select(s => s.Item2).Append(("@id", (object)storeId)).ToArray());
                return;
            }
            foreach (var column in info.Where(c => c.NotNull && !c.HasDefault && !values.ContainsKey(c.Name)))
                values[column.Name] = column.Type.ToUpperInvariant() switch
                {
                    var t when t.Contains("INT") || t.Contains("BIT") || t.Contains("DEC") || t.Contains("NUM") || t.Contains("MONEY") || t.Contains("FLOAT") || t.Contains("REAL") => 0,
                    var t when t.Contains("DATE") || t.Contains("TIME") => Now,
                    var t when t.Contains("UNIQUE") => Guid.NewGuid().ToString().ToUpperInvariant(),
                    _ => string.Empty
                };
            var names = values.Keys.ToList();
            Execute(connection, $"INSERT INTO [Store] ({string.Join(", ", names.Select(Quote))}) VALUES ({string.Join(", ", names.Select((k, n) => "@p" + n))})",
                names.Select((k, n) => ("@p" + n, values[k])).ToArray());
        }

        public void SaveHubUrl(int storeId, string hubUrl)
        {
            using var connection = Open();
            Execute(connection, "INSERT INTO CentralStoreLink (StoreID, HubUrl, LastHandshake) VALUES (@s, @u, @t) " +
                "ON CONFLICT(StoreID) DO UPDATE SET HubUrl = COALESCE(excluded.HubUrl, HubUrl), LastHandshake = excluded.LastHandshake",
                ("@s", storeId), ("@u", string.IsNullOrWhiteSpace(hubUrl) ? null : hubUrl), ("@t", Now));
        }

        public string GetHubUrl(int storeId)
        {
            using var connection = Open();
            return Column(connection, "SELECT HubUrl FROM CentralStoreLink WHERE StoreID = @s", o => o as string, ("@s", storeId)).FirstOrDefault();
        }
        #endregion

        #region Packages
        /// <summary>Keeps a package received from a store; a package received twice is kept once.</summary>
        public void KeepReceived(int storeId, int packageType, Guid packageId, Guid fromServiceId, string packageName, string moduleName, Guid? groupId, string package)
        {
            using var connection = Open();
            Execute(connection, "INSERT OR IGNORE INTO CentralReceivedPackage (PackageId, StoreID, PackageType, FromServiceID, PackageName, ModuleName, GroupId, Package, ReceivedAt) " +
                "VALUES (@id, @s, @t, @f, @n, @m, @g, @p, @r)",
                ("@id", packageId.ToString()), ("@s", storeId), ("@t", packageType), ("@f", fromServiceId.ToString()), ("@n", packageName),
                ("@m", moduleName), ("@g", groupId?.ToString()), ("@p", package), ("@r", Now));
        }

        public int CountReceivedInGroup(Guid groupId)
        {
            using var connection = Open();
            return Column(connection, "SELECT COUNT(DISTINCT PackageId) FROM CentralReceivedPackage WHERE GroupId = @g", Convert.ToInt32, ("@g", groupId.ToString())).First();
        }

        /// <summary>Queues a package for a store unless the same package of the same type is already queued.</summary>
        public bool QueueOutgoing(int storeId, int packageType, Guid packageId, string dto)
        {
            using var connection = Open();
            return Execute(connection, "INSERT INTO CentralOutgoingPackage (PackageId, StoreID, PackageType, Dto, Status, CreatedAt) " +
                "SELECT @id, @s, @t, @d, 'Pending', @c WHERE NOT EXISTS (SELECT 1 FROM CentralOutgoingPackage WHERE PackageId = @id AND PackageType = @t AND StoreID = @s)",
                ("@id", packageId.ToString()), ("@s", storeId), ("@t", packageType), ("@d", dto), ("@c", Now)) > 0;
        }

        public List<(long Seq, int PackageType, string Dto)> PendingOutgoing(int storeId, int max)
        {
            var list = new List<(long, int, string)>();
            using var connection = Open();
            using var command = Command(connection, "SELECT Seq, PackageType, Dto FROM CentralOutgoingPackage WHERE StoreID = @s AND Status = 'Pending' ORDER BY Seq LIMIT @m", ("@s", storeId), ("@m", max));
            using var reader = command.ExecuteReader();
            while (reader.Read()) list.Add((reader.GetInt64(0), reader.GetInt32(1), reader.GetString(2)));
            return list;
        }

        public int CountPending(int storeId)
        {
            using var connection = Open();
            return Column(connection, "SELECT COUNT(1) FROM CentralOutgoingPackage WHERE StoreID = @s AND Status = 'Pending'", Convert.ToInt32, ("@s", storeId)).First();
        }

        public void MarkSent(long seq, bool ok, string error)
        {
            using var connection = Open();
            Execute(connection, "UPDATE CentralOutgoingPackage SET Status = CASE WHEN @ok = 1 THEN 'Sent' ELSE Status END, Error = @e, SentAt = CASE WHEN @ok = 1 THEN @t ELSE SentAt END WHERE Seq = @q",
                ("@ok", ok ? 1 : 0), ("@e", error), ("@t", Now), ("@q", seq));
        }

        /// <summary>Records the store's feedback on a business object central sent it.</summary>
        public void MarkFeedback(int storeId, Guid packageId, bool failed, string error)
        {
            using var connection = Open();
            Execute(connection, "UPDATE CentralOutgoingPackage SET Status = @st, Error = @e WHERE StoreID = @s AND PackageId = @id AND PackageType = 13",
                ("@st", failed ? "Failed" : "Processed"), ("@e", error), ("@s", storeId), ("@id", packageId.ToString()));
        }

        public void KeepPostedJob(string name, string job)
        {
            using var connection = Open();
            Execute(connection, "INSERT INTO CentralPostedJob (Name, Job, ReceivedAt) VALUES (@n, @j, @r)", ("@n", name), ("@j", job), ("@r", Now));
        }

        public void KeepSyncFeedback(int storeId, string table, IEnumerable<string> syncGuids)
        {
            using var connection = Open();
            using var transaction = connection.BeginTransaction();
            using var command = Command(connection, "INSERT INTO CentralSyncFeedback (StoreID, TableName, SyncGuid, ReceivedAt) VALUES (@s, @t, @g, @r)",
                ("@s", storeId), ("@t", table), ("@g", null), ("@r", Now));
            command.Transaction = transaction;
            foreach (var guid in syncGuids)
            {
                command.Parameters["@g"].Value = guid;
                command.ExecuteNonQuery();
            }
            transaction.Commit();
        }
        #endregion
    }
}
