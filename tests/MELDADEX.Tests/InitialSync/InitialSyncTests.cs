/*
 * Reads the shared InitialSyncRun to check each step of the sync. The tests cover which tables are
 * synced, paging against central, SyncGuid adoption and staging cleanup, the report file, and
 * feedback stored on central. The last two tests run extra syncs on the same fixture to check
 * error handling when central is unreachable or lacks a table.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Stub;
using MELDADEX.Central.Tool.InitialSync.Client;
using MELDADEX.Central.Tool.InitialSync.Common.Helpers;
using MELDADEX.Central.Tool.InitialSync.Common.Models;
using Xunit;

namespace MELDADEX.Tests.InitialSync
{
    // The sync's steps, read from one run of store 1 against the central stand-in (InitialSyncRun).
    public class InitialSyncTests : IClassFixture<InitialSyncRun>
    {
        private readonly InitialSyncRun run;

        public InitialSyncTests(InitialSyncRun run) => this.run = run;

        [Fact]
        public void Tables_with_rows_of_the_store_are_synced_and_empty_ones_are_not()
        {
            Assert.Equal(new[] { "Department", "Item", "ItemMessage", "Register" }, run.Tables.Keys.OrderBy(t => t));
        }

        [Fact]
        public void Each_page_of_5000_rows_is_fetched_from_central()
        {
            // Department, Item and Register take one call each and ItemMessage takes two, 5000
            // rows then 1, giving 5.
            Assert.Equal(5, run.SyncTableCalls); // ItemMessage's 5001 rows are two pages
            Assert.Equal("5001 updated.", run.Tables["ItemMessage"].Parameters[0]);
        }

        [Fact]
        public void The_stores_SyncGuids_become_centrals_and_staging_tables_are_dropped()
        {
            // D1 and the store-1 register take central's GUIDs; D9 and the store-2 register have
            // no central match and keep their own.
            Assert.Equal(new[] { "aaaaaaaa-0000-0000-0000-000000000001", "11111111-0000-0000-0000-000000000009" }, run.Query("SELECT SyncGuid FROM Department ORDER BY Code"));
            Assert.Equal(new[] { "cccccccc-0000-0000-0000-000000000001", "33333333-0000-0000-0000-000000000002" }, run.Query("SELECT SyncGuid FROM Register ORDER BY StoreID"));
            // The message M1 takes central's GUID, the one ending in 2.
            Assert.Equal("00000001-0000-0000-0000-000000000002", run.Query("SELECT SyncGuid FROM ItemMessage WHERE Title = 'M1'").Single());
            Assert.Empty(run.Query("SELECT name FROM sys.tables WHERE name LIKE 'tempInitSync%'"));
        }

        [Fact]
        public void Duplicates_and_rows_central_lacks_are_reported()
        {
            Assert.Equal("Type\tTable\tSyncGuid\tMessage", run.Report[0]);
            // The doubled I2 is reported under central's GUID for I2.
            Assert.Contains("Duplicate\tItem\tbbbbbbbb-0000-0000-0000-000000000002\t", run.Report);
            Assert.Contains("NotFoundInServer\tDepartment\t11111111-0000-0000-0000-000000000009\t", run.Report);
            // The duplicate leaves Item with a warning, while ItemMessage, matched row for row,
            // succeeds.
            Assert.Equal(ConsoleStatus.Warning, run.Tables["Item"].Status);
            Assert.Equal(ConsoleStatus.Success, run.Tables["ItemMessage"].Status);
        }

        [Fact]
        public void Feedback_of_global_catalog_tables_is_sent_to_central()
        {
            using var connection = run.Central.Open();
            var feedback = CentralDatabase.Column(connection, "SELECT DISTINCT TableName || ' ' || lower(SyncGuid) FROM CentralSyncFeedback WHERE StoreID = 1 ORDER BY 1", o => (string)o);
            // DISTINCT folds repeated feedback rows; only Item rows appear, one per central item.
            Assert.Equal(new[] { "Item bbbbbbbb-0000-0000-0000-000000000001", "Item bbbbbbbb-0000-0000-0000-000000000002" }, feedback);
        }

        [Fact]
        public async Task Central_unreachable_ends_every_table_in_error()
        {
            // Port 1 has no listener, so every post fails.
            var (tables, _) = await run.Sync("http://127.0.0.1:1");

            Assert.All(tables.Values, line => Assert.Equal(ConsoleStatus.Error, line.Status));
            Assert.Contains("Exception occurs while posting job to server", tables["Department"].ToString());
        }

        [Fact]
        public async Task A_table_central_does_not_know_ends_in_error_and_the_others_sync()
        {
            run.Query("INSERT INTO Voucher (Number, SyncGuid) VALUES ('V1', '44444444-0000-0000-0000-000000000001')");
            // The TableInfos registry is static, so Voucher is removed in finally to keep it out
            // of later syncs.
            TableHelper.TableInfos.Add("Voucher", new TableInfo("Voucher", "Number"));
            try
            {
                var (tables, _) = await run.Sync(run.CentralUrl);

                Assert.Equal(ConsoleStatus.Error, tables["Voucher"].Status);
                Assert.Contains("Table 'Voucher' is not known to the central server.", tables["Voucher"].ToString());
                Assert.NotEqual(ConsoleStatus.Error, tables["Department"].Status);
            }
            finally
            {
                TableHelper.TableInfos.Remove("Voucher");
            }
        }
    }
}
