/*
 * Tests the consistency-checker console against CheckerRun: argument parsing, the private
 * date-batch splitter, and whole checker runs per table group. Groups lists the tables each
 * group's checkers cover. Seed gives a table more rows in the store than in central, so a run must
 * find and post exactly the difference. Guid derives each row's SyncGuid from the table and key,
 * so a row gets the same SyncGuid in both databases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CommandLine;
using MELDADEX.Central.Stub;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;
using MELDADEX.Central.Tool.ConsistencyChecker.Console;
using Xunit;

namespace MELDADEX.Tests.ConsistencyChecker
{
    public class ConsistencyCheckerTests
    {
        // A checked table: its checker, its key column and the column that places a row in the range
        // (TaxEntry is placed by the transaction its TransactionNumber names).
        public sealed record Table(Func<IEntityChecker> Checker, string Name, string Key, string Column);

        /// <summary>
        /// Checker is a factory, so each call to Check gets new checker instances.
        /// </summary>
        public static readonly Dictionary<string, Table[]> Groups = new()
        {
            ["sales"] = new[]
            {
                new Table(() => new TransactionChecker(), "Transaction", "TransactionNumber", "Time"),
                new Table(() => new TransactionEntryChecker(), "TransactionEntry", "ID", "TransactionTime"),
                new Table(() => new TaxEntryChecker(), "TaxEntry", "ID", "TransactionNumber"),
            },
            ["ar"] = new[]
            {
                new Table(() => new PaymentChecker(), "Payment", "ID", "Time"),
                new Table(() => new ArChecker(), "AR_Transaction", "ID", "PostedDate"),
                new Table(() => new ARLedgerEntryChecker(), "AR_LedgerEntry", "ID", "PostingDate"),
            },
            ["orders"] = new[]
            {
                new Table(() => new OrderChecker(1), "Order", "ID", "Time"),
                new Table(() => new OrderHistoryChecker(), "OrderHistory", "ID", "Date"),
            },
            ["po"] = new[]
            {
                new Table(() => new PurchaseOrderChecker(), "PurchaseOrder", "ID", "LastUpdated"),
                new Table(() => new InventoryTransferLogChecker(), "InventoryTransferLog", "ID", "DateTransferred"),
            },
            ["dp"] = new[] { new Table(() => new DropPayoutChecker(), "DropPayout", "ID", "Time") },
            ["timecard"] = new[] { new Table(() => new TimeCardChecker(), "TimeCard", "ID", "TimeIn") },
            ["timeclock"] = new[] { new Table(() => new TimeClockChecker(), "TimeClock", "ID", "TimeIn") },
        };

        // Store rows 1..storeRows in the range (and row 100000 a month later, outside it); central has rows 1..centralRows of store 1.
        private static void Seed(CheckerRun run, Table table, int storeRows, int centralRows)
        {
            // For date columns key k lands k % 7 days after From at 10:00, inside the week (key 9
            // gives From + 2 days, 10:00), while key 100000 lands 40 days on, outside it. For
            // TaxEntry the value is the key itself, so TaxEntry row k names transaction k, and row
            // 100000 names a transaction that is itself out of range.
            object Place(int key) => table.Column == "TransactionNumber" ? key : CheckerRun.From.AddDays(key == 100000 ? 40 : key % 7).AddHours(10);
            using (var connection = new SqlConnection(run.Store))
            {
                connection.Open();
                using var transaction = connection.BeginTransaction();
                // Keys 1..storeRows plus the out-of-range 100000 go in one transaction; storeRows
                // 5 writes keys 1–5 and 100000.
                foreach (var key in Enumerable.Range(1, storeRows).Append(100000))
                {
                    // The order checker alone reads only the store's own rows.
                    var (storeColumn, storeValue) = table.Name == "Order" ? (", [StoreID]", ", 1") : (string.Empty, string.Empty);
                    using var command = new SqlCommand($"INSERT INTO [{table.Name}] ([{table.Key}], [{table.Column}], [SyncGuid]{storeColumn}) VALUES (@k, @c, @g{storeValue})", connection, transaction);
                    command.Parameters.AddWithValue("@k", key);
                    command.Parameters.AddWithValue("@c", Place(key));
                    command.Parameters.AddWithValue("@g", Guid(table.Name, key));
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            using (var connection = run.Central.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var key in Enumerable.Range(1, centralRows))
                {
                    // Central gets keys 1..centralRows of store 1 with the same SyncGuid as text;
                    // with 5 store rows and 2 central rows, keys 3, 4 and 5 are missing.
                    using var command = CentralDatabase.Command(connection, $"INSERT INTO [{table.Name}] ([{table.Key}], [{table.Column}], [SyncGuid], [StoreID]) VALUES (@k, @c, @g, 1)",
                        ("@k", key), ("@c", Place(key)), ("@g", Guid(table.Name, key).ToString()));
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Packs the key into the first Guid field and the table name's length and first character
        /// into the next two, leaving the last eight bytes zero. Payment key 3 gives
        /// 00000003-0007-0050-0000-000000000000, so rows of one table differ by key.
        /// </summary>
        private static Guid Guid(string table, int key) => new Guid(key, (short)table.Length, (short)table[0], new byte[8]);

        [Fact]
        public void Options_are_parsed_as_the_assistant_passes_them()
        {
            var args = Parser.Default.ParseArguments<ConsoleArguments>(new[] { "2024-03-01", "2024-03-20", "-c", "Store Hub", "-i:", "s", "po", "-u" }).Value;
            Assert.Equal((new DateTime(2024, 3, 1), new DateTime(2024, 3, 20), "Store Hub", true, false, null),
                (args.From, args.To, args.ClientName, args.UpdateExistingData, args.Nowait, args.Period));
            // The assertion trims colons and drops empty entries, so "-i:" followed by s and po
            // counts as including s and po.
            Assert.Equal(new[] { "s", "po" }, args.Includes.Select(o => o.Trim(':')).Where(o => o.Length > 0));

            // -n sets Nowait and -p sets Period, and --include is the long form of -i; without
            // dates, From and To stay null.
            var silent = Parser.Default.ParseArguments<ConsoleArguments>(new[] { "-n", "-p", "w", "--include", "dp", "tc" }).Value;
            Assert.Equal((null, null, true, "w", false), (silent.From, silent.To, silent.Nowait, silent.Period, silent.UpdateExistingData));
            Assert.Equal(new[] { "dp", "tc" }, silent.Includes);
        }

        [Fact]
        public void Date_range_is_split_into_seven_day_batches()
        {
            // SplitDateIntoBatches is private, so it is invoked by reflection on the BusinessLogic
            // instance.
            var split = typeof(BusinessLogic).GetMethod("SplitDateIntoBatches", BindingFlags.NonPublic | BindingFlags.Instance);
            var from = new DateTime(2024, 3, 1);
            var batches = (List<(DateTime From, DateTime To)>)split.Invoke(BusinessLogic.Instance, new object[] { from, from.AddDays(17).AddTicks(-1), TimeSpan.FromDays(7) });

            // Each batch ends 7 days after its start, the next starts one tick after that end, and
            // the last is cut at To. For 17 days less a tick this gives 0–7d, 7d+1t to 14d+1t, and
            // 14d+2t to 17d−1t.
            Assert.Equal(new[] { (from, from.AddDays(7)), (from.AddDays(7).AddTicks(1), from.AddDays(14).AddTicks(1)), (from.AddDays(14).AddTicks(2), from.AddDays(17).AddTicks(-1)) }, batches);
            // A range whose start equals its end gives no batches.
            Assert.Empty((List<(DateTime From, DateTime To)>)split.Invoke(BusinessLogic.Instance, new object[] { from, from, TimeSpan.FromDays(7) }));
        }

        [Theory]
        [InlineData("sales")]
        [InlineData("ar")]
        [InlineData("orders")]
        [InlineData("po")]
        [InlineData("dp")]
        [InlineData("timecard")]
        [InlineData("timeclock")]
        public async Task Each_group_posts_the_rows_of_the_range_that_central_lacks(string group)
        {
            await using var run = await CheckerRun.Start();
            // Each table gets store rows 1–5 and central rows 1–2.
            foreach (var table in Groups[group]) Seed(run, table, 5, 2);

            var missing = await run.Check(false, Groups[group].Select(o => o.Checker()).ToArray());

            // Each checker reports the 3 missing rows, and the posted keys are exactly 3, 4 and 5,
            // never the out-of-range 100000.
            Assert.All(missing, count => Assert.Equal(3, count));
            foreach (var table in Groups[group])
                Assert.Equal(new[] { "3", "4", "5" }, run.Posted(table.Name, table.Key).OrderBy(o => o));
            // Every posted job must use the FullDataSync operation.
            Assert.All(run.PostedJobs().SelectMany(bo => bo["Jobs"]), job => Assert.Equal("FullDataSync", (string)job["Operation"]));
        }

        [Fact]
        public async Task A_central_that_cannot_be_reached_ends_the_number_checks_with_nothing_missing()
        {
            await using var run = await CheckerRun.Start();
            // Transaction and TaxEntry checkers; central is stopped after seeding, so their posts
            // go to an address that no longer answers.
            var tables = new[] { Groups["sales"][0], Groups["sales"][2] };
            foreach (var table in tables) Seed(run, table, 3, 0);
            await run.StopCentral();

            Assert.Equal(new[] { 0, 0 }, await run.Check(false, tables.Select(o => o.Checker()).ToArray()));
        }

        [Fact]
        public async Task More_than_5000_ids_are_compared_in_batches_and_posted_in_jobs_of_50()
        {
            await using var run = await CheckerRun.Start();
            var payment = Groups["ar"][0];
            // 10120 store rows against central's 10000 leave keys 10001–10120 missing.
            Seed(run, payment, 10120, 10000);

            Assert.Equal(new[] { 120 }, await run.Check(false, payment.Checker()));

            // 10120 ids go to central as 5000 + 5000 + 120; the 120 it lacks come back in jobs of 50.
            Assert.Equal(3, run.Calls.Count(o => o == "CompareMissingGuid"));
            // The 120 missing rows come in jobs of 50, 50 and 20; sorting the counts removes any
            // dependence on post order.
            Assert.Equal(new[] { 50, 50, 20 }, run.PostedJobs().Select(bo => bo["Jobs"].Count()).OrderByDescending(o => o));
            Assert.Equal(Enumerable.Range(10001, 120).Select(o => o.ToString()), run.Posted("Payment", "ID").OrderBy(int.Parse));
        }

        [Fact]
        public async Task Update_existing_data_resends_every_row_of_the_range()
        {
            await using var run = await CheckerRun.Start();
            var tables = new[] { Groups["timecard"][0], Groups["ar"][0] };
            // Three rows in both databases, so a plain run finds nothing missing and posts
            // nothing.
            foreach (var table in tables) Seed(run, table, 3, 3);

            Assert.Equal(new[] { 0, 0 }, await run.Check(false, tables.Select(o => o.Checker()).ToArray()));
            Assert.Empty(run.PostedJobs());

            // With UpdateExistingData set, each in-range row counts and is posted again, giving 3
            // per checker. The first run posted nothing, so Posted shows only this run's rows.
            Assert.Equal(new[] { 3, 3 }, await run.Check(true, tables.Select(o => o.Checker()).ToArray()));
            foreach (var table in tables)
                Assert.Equal(new[] { "1", "2", "3" }, run.Posted(table.Name, table.Key).OrderBy(o => o));
        }
    }
}
