/*
 * Tests MELDADEXVault through a vault with one JobEntry table keyed by SyncGuid and limited to
 * seven days of FailedDate. WithVault gives each test a fresh folder holding a Jobs.db vault and
 * deletes it afterwards. The tests cover insert, lookup by key and by field, count, delete, and
 * the removal on insert of entries past the limit date.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class MELDADEXVaultTests
    {
        public class JobEntry : MELDADEXVaultEntry
        {
            /// <summary>
            /// The BsonId makes SyncGuid the key that Get and Delete take.
            /// </summary>
            [BsonId]
            public Guid SyncGuid { get; set; }
            public string Name { get; set; }
            public DateTime FailedDate { get; set; }
        }

        // Built like the failed-jobs vault: one table whose records age out by FailedDate.
        private class JobVault : MELDADEXVault
        {
            protected override void OnInitializeTables()
            {
                // The table is registered first so that GetTable can return it; the cast reaches
                // SetLimitDate on the non-generic table type, with a 7-day span measured on
                // FailedDate.
                OnInitializeTable<JobEntry, MELDADEXVaultTable<JobEntry>>();
                ((MELDADEXVaultTable)GetTable<JobEntry>()).SetLimitDate(TimeSpan.FromDays(7), nameof(JobEntry.FailedDate));
            }
        }

        private static void WithVault(Action<JobVault> test)
        {
            var folder = Path.Combine(Path.GetTempPath(), "meldadex-vault-" + Guid.NewGuid().ToString("N"));
            try
            {
                var vault = new JobVault();
                vault.Initialize(new MELDADEXVaultInitArgument { Location = folder, Config = new MELDADEXVaultConfig { ConnectionString = "Jobs.db" } });
                test(vault);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Stores_finds_and_deletes_entries()
        {
            WithVault(vault =>
            {
                var a = new JobEntry { SyncGuid = Guid.NewGuid(), Name = "a", FailedDate = DateTime.Now };
                var b = new JobEntry { SyncGuid = Guid.NewGuid(), Name = "b", FailedDate = DateTime.Now };
                vault.Insert(a);
                vault.Insert(b);

                Assert.Equal("a", vault.Get<JobEntry>(a.SyncGuid).Name);
                // GetBy takes the value first and the field name second, and returns every match.
                Assert.Equal(b.SyncGuid, vault.GetBy<JobEntry>("b", nameof(JobEntry.Name)).Single().SyncGuid);
                Assert.Equal(2, vault.Count<JobEntry>());

                // Delete returns true when the key existed; Get then returns null for it.
                Assert.True(vault.Delete<JobEntry>(a.SyncGuid));
                Assert.Null(vault.Get<JobEntry>(a.SyncGuid));
                Assert.Equal(new[] { "b" }, vault.GetAll<JobEntry>().Select(e => e.Name));
            });
        }

        [Fact]
        public void Insert_removes_entries_older_than_the_limit_date()
        {
            WithVault(vault =>
            {
                // Thirty days back is past the seven-day limit, so this entry is gone once both
                // inserts are done, while the fresh one stays.
                vault.Insert(new JobEntry { SyncGuid = Guid.NewGuid(), Name = "old", FailedDate = DateTime.Now.AddDays(-30) });
                vault.Insert(new JobEntry { SyncGuid = Guid.NewGuid(), Name = "new", FailedDate = DateTime.Now });

                Assert.Equal(new[] { "new" }, vault.GetAll<JobEntry>().Select(e => e.Name));
            });
        }
    }
}
