/*
 * Sets up the local vault with two tables, the job queue and the bridge config record, and keeps
 * the connection string compressed at rest. The config table hooks every insert, update and read:
 * writes compress ConnectionString unless it already looks compressed, and reads decompress it.
 * Callers therefore get the plain string back from reads, while the file holds the compressed
 * form.
 */
using LiteDB;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;

namespace MELDADEX.Central.FlashBridge.Components
{
    public class MELDADEXFlashBridgeVault : MELDADEXVault
    {
        /// <summary>
        /// Returns false, so this vault doesn't ask for a separate read-only database.
        /// </summary>
        public override bool UseDifferentReadOnlyDB
        {
            get
            {
                return false;
            }
        }

        protected override void OnInitializeTables()
        {
            // Registers the queue table, whose OnGetFirst returns the oldest entry, and the config
            // table with its compression hooks.
            this.OnInitializeTable<BusinessObjectHolder, BusinessObjectHolderTable>();
            this.OnInitializeTable<MELDADEXFlashBridgeConfig, MELDADEXFlashBridgeConfigTable>();
        }
    }

    public class MELDADEXFlashBridgeConfig : IRMHVaultEntry
    {
        /// <summary>
        /// LiteDB ObjectId key; the bridge keeps one record and fetches it with GetFirst.
        /// </summary>
        [BsonId]
        public ObjectId Key { get; set; }

        public String ConnectionString { get; set; }

        public String HubUrl { get; set; }

        public Destination CurrentDestination { get; set; }
    }
}

namespace MELDADEX.Central.FlashBridge.Models
{
    public class MELDADEXFlashBridgeConfigTable : MELDADEXVaultTable<MELDADEXFlashBridgeConfig>
    {
        public MELDADEXFlashBridgeConfigTable(MELDADEXVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA) : base(vault, liteDA, readOnlyLiteDA)
        {
        }

        protected override void OnInsert(IEnumerable<MELDADEXFlashBridgeConfig> entries)
        {
            // Every entry in a batch is compressed before the base insert runs.
            foreach (var entry in entries)
            {
                ProcessBeforeUpdateOrInsert(entry);
            }
            base.OnInsert(entries);
        }

        protected override object OnInsert(MELDADEXFlashBridgeConfig entry)
        {
            ProcessBeforeUpdateOrInsert(entry);
            return base.OnInsert(entry);
        }

        protected override bool OnUpdate(MELDADEXFlashBridgeConfig entry)
        {
            ProcessBeforeUpdateOrInsert(entry);
            return base.OnUpdate(entry);
        }

        protected override bool OnUpdate(MELDADEXFlashBridgeConfig entry, object key)
        {
            ProcessBeforeUpdateOrInsert(entry);
            return base.OnUpdate(entry, key);
        }

        protected override MELDADEXFlashBridgeConfig OnGet(int index)
        {
            var entry = base.OnGet(index);
            ProcessAfterLoadEntry(entry);
            return entry;
        }

        protected override MELDADEXFlashBridgeConfig OnGet(object key)
        {
            var entry = base.OnGet(key);
            ProcessAfterLoadEntry(entry);
            return entry;
        }

        protected override IEnumerable<MELDADEXFlashBridgeConfig> OnGetBy(object value, string field)
        {
            // Decompresses each returned entry before handing the collection back.
            var entries = base.OnGetBy(value, field);
            foreach (var entry in entries)
            {
                ProcessAfterLoadEntry(entry);
            }
            return entries;
        }

        protected override MELDADEXFlashBridgeConfig OnGetFirst()
        {
            var entry = base.OnGetFirst();
            ProcessAfterLoadEntry(entry);
            return entry;
        }

        protected override MELDADEXFlashBridgeConfig OnGetLastBy(string field)
        {
            var entry = base.OnGetLastBy(field);
            ProcessAfterLoadEntry(entry);
            return entry;
        }

        protected override IEnumerable<MELDADEXFlashBridgeConfig> OnGetTop(int count)
        {
            var entries = base.OnGetTop(count);
            foreach (var entry in entries)
            {
                ProcessAfterLoadEntry(entry);
            }
            return entries;
        }

        /// <summary>
        /// After an insert or update, the caller's object holds the compressed string. The
        /// IsCompressed test stops a second write of that same object from compressing it again.
        /// </summary>
        private void ProcessBeforeUpdateOrInsert(MELDADEXFlashBridgeConfig entry)
        {
            if (!DataStringHelper.IsCompressed(entry.ConnectionString))
            {
                entry.ConnectionString = DataStringHelper.Compress(entry.ConnectionString);
            }
        }

        private void ProcessAfterLoadEntry(MELDADEXFlashBridgeConfig entry)
        {
            // A null entry, as from an empty table, passes through untouched; a value that doesn't
            // look compressed is returned as stored.
            if (entry != null)
            {
                if (DataStringHelper.IsCompressed(entry.ConnectionString))
                {
                    entry.ConnectionString = DataStringHelper.Decompress(entry.ConnectionString);
                }
            }
        }
    }
}
