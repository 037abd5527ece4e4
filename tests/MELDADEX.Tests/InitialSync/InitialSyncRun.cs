/*
 * xUnit fixture that builds a store database and a central service, runs one initial sync of store
 * 1, and keeps its results for InitialSyncTests. InitializeAsync seeds both databases by running
 * SQL straight against their files through SQLite. It then starts an in-process web app on a free
 * port, which records each posted action name and hands the request to CentralApi, and finally
 * calls Sync. Tests may call Sync and Query again against the same databases and server;
 * DisposeAsync stops the server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Stub;
using MELDADEX.Central.Tool.InitialSync.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Xunit;

namespace MELDADEX.Tests.InitialSync
{
    // One store database (SQL stand-in, store seed schema) and one central stand-in (its own central
    // database, store 1 with key "key1", served on a free local port), seeded with the same rows
    // under different SyncGuids, and one sync of store 1 through BusinessLogic, whose results the
    // tests read.
    public sealed class InitialSyncRun : IAsyncLifetime
    {
        /// <summary>
        /// Kept so that DisposeAsync can stop the host it started.
        /// </summary>
        private WebApplication central;

        public async Task InitializeAsync()
        {
            // Uses a default data folder under the temp path when the variable is unset; the
            // central configuration below reads the same variable.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA")))
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", Path.Combine(Path.GetTempPath(), "meldadex-sqldata"));
            // One random suffix names both databases, so each fixture gets its own.
            var name = Guid.NewGuid().ToString("N");
            Store = SqlDatabaseSeeder.CreateFromSchema("InitSyncStore" + name, "store");
            Central = new CentralDatabase(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Central:DataFolder"] = Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA"),
                ["Central:Catalog"] = "InitSyncCentral" + name,
                ["Central:SchemaFile"] = Path.Combine(AppContext.BaseDirectory, "Schemas", "central.sql"),
            }).Build());
            Central.EnsureCreated();
            // The store must exist with key key1 before syncing, because Sync initializes with
            // store 1 and that key.
            Central.AddStore(1, "key1", true);

            // Store rows: D9 and the store-2 register exist only here, and I2 appears twice.
            // ItemMessage gets 5001 rows whose SyncGuid starts with i as eight zero-padded digits,
            // so i = 1 gives 00000001-0000-0000-0000-000000000001.
            Sql(SqlDatabaseSeeder.DatabaseFile("InitSyncStore" + name), @"
                INSERT INTO Department (Code, Name, SyncGuid) VALUES ('D1', 'Grocery', '11111111-0000-0000-0000-000000000001'), ('D9', 'Store only', '11111111-0000-0000-0000-000000000009');
                INSERT INTO Item (ItemLookupCode, Description, SyncGuid) VALUES ('I1', 'Milk', '22222222-0000-0000-0000-000000000001'), ('I2', 'Bread', '22222222-0000-0000-0000-000000000002'), ('I2', 'Bread twin', '22222222-0000-0000-0000-000000000003');
                INSERT INTO Register (StoreID, Number, SyncGuid) VALUES (1, 1, '33333333-0000-0000-0000-000000000001'), (2, 1, '33333333-0000-0000-0000-000000000002');
                WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 5001)
                INSERT INTO ItemMessage (Title, SyncGuid) SELECT 'M' || i, printf('%08d-0000-0000-0000-000000000001', i) FROM n;");
            // Central holds the shared rows once each under other SyncGuids, plus the same 5001
            // messages with GUIDs ending in 2.
            Sql(Central.FilePath, @"
                INSERT INTO Department (Code, Name, SyncGuid) VALUES ('D1', 'Grocery', 'aaaaaaaa-0000-0000-0000-000000000001');
                INSERT INTO Item (ItemLookupCode, Description, SyncGuid) VALUES ('I1', 'Milk', 'bbbbbbbb-0000-0000-0000-000000000001'), ('I2', 'Bread', 'bbbbbbbb-0000-0000-0000-000000000002');
                INSERT INTO Register (StoreID, Number, SyncGuid) VALUES (1, 1, 'cccccccc-0000-0000-0000-000000000001');
                WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 5001)
                INSERT INTO ItemMessage (Title, SyncGuid) SELECT 'M' || i, printf('%08d-0000-0000-0000-000000000002', i) FROM n;");

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the OS pick a free port; the real address is known only after
            // StartAsync.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            central = builder.Build();
            central.MapPost("/api/{**action}", context =>
            {
                // Records the last path segment, the action name; a ConcurrentBag is used because
                // requests can be handled on several threads at once.
                Calls.Add(context.Request.Path.Value.Split('/').Last());
                return CentralApi.Handle(context, Central);
            });
            await central.StartAsync();
            CentralUrl = central.Urls.First();

            (Tables, Report) = await Sync(CentralUrl);
            // Counted right after the fixture's own sync, so later Sync calls by tests do not
            // change it.
            SyncTableCalls = Calls.Count(c => c == "SyncTable");
        }

        public string Store { get; private set; }
        public CentralDatabase Central { get; private set; }
        public string CentralUrl { get; private set; }
        public ConcurrentBag<string> Calls { get; } = new ConcurrentBag<string>();
        public Dictionary<string, StatusLine> Tables { get; private set; }
        public string[] Report { get; private set; }
        public int SyncTableCalls { get; private set; }

        /// <summary>Syncs store 1 and returns its table status lines (by table) and the report's lines.</summary>
        public async Task<(Dictionary<string, StatusLine> Tables, string[] Report)> Sync(string centralUrl)
        {
            // A new BusinessLogic is built on each call, for store 1 with key1, against the given
            // central URL and the store database.
            var businessLogic = new BusinessLogic();
            businessLogic.Initialize(new BusinessLogicInitArgument { StoreID = 1, StoreKey = "key1", IsLogInitSync = true, CentralRestServerUrl = centralUrl, DbConnectionString = Store });
            var report = Path.Combine(Path.GetTempPath(), $"InitialSync-{Guid.NewGuid():N}.txt");
            await businessLogic.Start(report);
            // Polls every 50 ms for up to 60000 ms, which is 1200 polls, then gives up with a
            // TimeoutException.
            for (var waited = 0; businessLogic.IsRunning && waited < 60000; waited += 50) await Task.Delay(50);
            if (businessLogic.IsRunning) throw new TimeoutException("The sync did not finish.");
            // Takes each table's last status line from the shared ConsoleHelper, keyed by table
            // name; a repeated table name would make ToDictionary throw.
            return (ConsoleHelper.Instance.TableStatusLines.ToDictionary(t => t.TableName, t => t.StatusLines.Last()), File.ReadAllLines(report));
        }

        /// <summary>
        /// Returns the first column of each row as lowercase text, so GUIDs compare against
        /// lowercase literals.
        /// </summary>
        public List<string> Query(string sql)
        {
            using var connection = new SqlConnection(Store);
            connection.Open();
            using var reader = new SqlCommand(sql, connection).ExecuteReader();
            var values = new List<string>();
            while (reader.Read()) values.Add(Convert.ToString(reader.GetValue(0)).ToLowerInvariant());
            return values;
        }

        private static void Sql(string file, string sql)
        {
            using var connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            // The script holds several statements, all run by this one command.
            command.ExecuteNonQuery();
        }

        public async Task DisposeAsync()
        {
            await central.StopAsync();
            await central.DisposeAsync();
        }
    }
}
