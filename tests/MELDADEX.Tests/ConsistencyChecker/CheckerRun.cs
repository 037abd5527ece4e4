/*
 * Gives each consistency-checker test a store database and a central server that the checkers
 * reach over HTTP. Start creates both under one fresh name and maps POSTs under /api/ to
 * CentralApi.Handle, recording each call's last path segment in Calls. Check hands each checker
 * the central address, the store connection, StoreID 1 and the fixed week, then polls until it
 * stops. PostedJobs and Posted read back what central stored in CentralPostedJob, and disposal
 * stops the web app.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Stub;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace MELDADEX.Tests.ConsistencyChecker
{
    // One store database (SQL stand-in, store seed schema, StoreID 1) and one central stand-in
    // (its own central database, served on a free local port) for one checker run.
    internal sealed class CheckerRun : IAsyncDisposable
    {
        /// <summary>
        /// From is midnight and To is one tick before From plus seven days, so the range is exactly
        /// one week with both ends inclusive.
        /// </summary>
        public static readonly DateTime From = new DateTime(2024, 3, 1), To = From.AddDays(7).AddTicks(-1);

        private readonly WebApplication central;

        private CheckerRun(string store, CentralDatabase db, WebApplication central)
        {
            Store = store;
            Central = db;
            this.central = central;
        }

        public string Store { get; }
        public CentralDatabase Central { get; }
        public ConcurrentBag<string> Calls { get; } = new ConcurrentBag<string>();

        public static async Task<CheckerRun> Start()
        {
            // When the data folder variable is unset, a temp folder is chosen and written back, so
            // later reads of the variable in this process see the same folder.
            var folder = Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "meldadex-sqldata");
                Environment.SetEnvironmentVariable("MELDADEX_SQL_DATA", folder);
            }
            // A new GUID name keeps this run's store and central databases apart from those of
            // other runs.
            var name = Guid.NewGuid().ToString("N");
            var store = SqlDatabaseSeeder.CreateFromSchema("CheckerStore" + name, "store");
            // The store's Configuration row sets StoreID 1, the same id Check passes to the
            // checkers and Seed writes to central.
            Execute(store, "INSERT INTO [Configuration] ([StoreID]) VALUES (1)");

            var db = new CentralDatabase(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Central:DataFolder"] = folder,
                ["Central:Catalog"] = "CheckerCentral" + name,
                ["Central:SchemaFile"] = Path.Combine(AppContext.BaseDirectory, "Schemas", "central.sql"),
            }).Build());
            db.EnsureCreated();

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the OS pick a free port; Check reads the bound address back from
            // central.Urls.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            var run = new CheckerRun(store, db, app);
            app.MapPost("/api/{**action}", context =>
            {
                // Only the last segment is kept, so a POST to /api/a/b is recorded as b; tests
                // count endpoint hits by this name.
                run.Calls.Add(context.Request.Path.Value.Split('/').Last());
                return CentralApi.Handle(context, db);
            });
            await app.StartAsync();
            return run;
        }

        /// <summary>
        /// Opens a new connection for each call and runs one non-query, adding each name/value pair
        /// as a parameter.
        /// </summary>
        public static void Execute(string connectionString, string sql, params (string, object)[] parameters)
        {
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            command.ExecuteNonQuery();
        }

        /// <summary>Stops central; the checkers still post to its address, which no longer answers.</summary>
        public Task StopCentral() => central.StopAsync();

        /// <summary>Runs the checkers one after another, as the console does, and returns their reports' missing totals.</summary>
        public async Task<int[]> Check(bool updateExistingData, params IEntityChecker[] checkers)
        {
            foreach (var checker in checkers)
            {
                checker.Initialize(new EntityCheckerInitArgument
                {
                    CentralRestServerUrl = central.Urls.First(),
                    DbConnectionString = Store,
                    StoreID = 1,
                    FromDate = From,
                    ToDate = To,
                    UpdateExistingData = updateExistingData
                });
                checker.Run();
                // Polls in 50 ms steps for at most 60000 ms of delay; a checker still running
                // after that fails the run with its report's logs as the message.
                for (var waited = 0; checker.IsRunning && waited < 60000; waited += 50) await Task.Delay(50);
                if (checker.IsRunning) throw new TimeoutException(string.Join(Environment.NewLine, checker.Report.GetLogs(0)));
            }
            // Totals are read after all checkers have run, in the order the checkers were passed.
            return checkers.Select(o => o.Report.TotalMissing).ToArray();
        }

        /// <summary>The posted jobs (business-object JSON) kept by central.</summary>
        public List<JObject> PostedJobs()
        {
            using var connection = Central.Open();
            // Rows come back in ID order, and each Job column is parsed as one business-object
            // JSON.
            return CentralDatabase.Column(connection, "SELECT Job FROM CentralPostedJob ORDER BY ID", o => JObject.Parse((string)o));
        }

        /// <summary>The values of one column of the rows sent for a table in the posted jobs.</summary>
        public List<string> Posted(string table, string column) => PostedJobs()
            .SelectMany(bo => bo["Jobs"]).Where(job => (string)job["Table"] == table)
            .Select(job => (string)job["Fields"].First(f => (string)f["Name"] == column)["Value"]).ToList();

        public async ValueTask DisposeAsync()
        {
            await central.StopAsync();
            await central.DisposeAsync();
        }
    }
}
