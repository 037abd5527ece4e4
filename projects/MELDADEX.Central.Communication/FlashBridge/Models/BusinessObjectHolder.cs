/*
 * Defines the queued sync entry stored in the local vault, and its table. Each entry holds a
 * compressed payload plus routing, grouping and notification fields, and the table hands out the
 * entry with the earliest Date first.
 */
using LiteDB;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Structural;
using System;
using System.Linq;

namespace MELDADEX.Central.FlashBridge.Models
{
    public class BusinessObjectHolder : IRMHVaultEntry
    {
        /// <summary>
        /// Stamps the local creation time, which OnGetFirst orders by, and marks the entry as not
        /// yet notified.
        /// </summary>
        public BusinessObjectHolder()
        {
            this.Date = DateTime.Now;
            NotifiedClient = false;
        }

        /// <summary>
        /// Primary key in the vault, so each SyncGuid is stored at most once.
        /// </summary>
        [BsonId]
        public Guid SyncGuid { get; set; }

        public int Source { get; set; }

        public String BoName { get; set; }

        public Guid SourceService { get; set; }

        public String SourceModuleName { get; set; }

        public String PackageName { get; set; }

        public Destination Destination { get; set; }

        public DateTime? Date { get; set; }

        public string Data { get; set; }

        public bool NotifiedClient { get; set; }

        public DateTime? NotifiedClientDate { get; set; }

        public Guid GroupId { get; set; }

        public bool WaitForGroup { get; set; }

        public int TotalGroupPackage { get; set; }

        public String GroupName { get; set; }

        public String GroupFeedbackPath { get; set; }

        public DataRootType DataRootType { get; set; }

        public bool IsFowardedJob { get; set; }

        /// <summary>
        /// True only when the entry was queued with a group whose Id was non-empty.
        /// </summary>
        public bool HasGroup()
        {
            return GroupId != Guid.Empty;
        }
    }

    public class BusinessObjectHolderTable : MELDADEXVaultTable<BusinessObjectHolder>
    {
        public BusinessObjectHolderTable(MELDADEXVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA)
            : base(vault, liteDA, readOnlyLiteDA)
        {

        }

        /// <summary>
        /// Query.All over Date ascending makes FindOne return the oldest queued entry.
        /// </summary>
        protected override BusinessObjectHolder OnGetFirst()
        {
            return this.ReadOnlyEntries.FindOne(Query.All("Date", Query.Ascending));
        }
    }
}
