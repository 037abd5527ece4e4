using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Framework.Structural
{
    public class MELDADEXVaultTable<TEntry> : MELDADEXVaultTable, IRMHVaultTable<TEntry>
        where TEntry : IRMHVaultEntry
    {
        #region Constructor

        public MELDADEXVaultTable(IRMHVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA) : base(vault, liteDA)
        {
            Entries = LiteDA.GetCollection<TEntry>();
            ReadOnlyEntries = readOnlyLiteDA.GetCollection<TEntry>();
        }

        #endregion
        #region Property

        /// <summary>
        /// Store the collection of all TEntry
        /// </summary>
        public ILiteCollection<TEntry> Entries { get; }
        /// <summary>
        /// Use readOnly vault to read data from the vault, better performance than usual.
        /// </summary>
        public ILiteCollection<TEntry> ReadOnlyEntries { get; }

        #endregion
        #region Implementation
        /// <summary>
        /// Deletes an entry by key.
        /// </summary>
        /// <param name="key">Identity of this entry.</param>
        public bool Delete(object key)
        {
            return RetryHelper.Retry(() =>
            {
                return OnDelete(key);
            }, RetryCount);
        }

        /// <summary>
        /// Gets an entry by key
        /// </summary>
        /// <param name="key">Identity of this entry.</param>
        public TEntry Get(object key)
        {
            return RetryHelper.Retry(() =>
            {
                return OnGet(key);
            }, RetryCount);
        }

        /// <summary>
        /// Gets an entry by Index
        /// </summary>
        /// <param name="index">Index of this entry.</param>
        public TEntry Get(int index)
        {
            return RetryHelper.Retry(() =>
            {
                return OnGet(index);
            }, RetryCount);
        }

        /// <summary>
        /// Gets all entries.
        /// </summary>
        public IEnumerable<TEntry> GetAll()
        {
            return RetryHelper.Retry(() =>
            {
                return OnGetAll();
            }, RetryCount);
        }

        /// <summary>
        /// Gets entries by value and field.
        /// </summary>
        public IEnumerable<TEntry> GetBy(object value, string field)
        {
            return RetryHelper.Retry(() =>
            {
                return OnGetBy(value, field);
            }, RetryCount);
        }

        /// <summary>
        /// Gets an last entry by field.
        /// </summary>
        public TEntry GetLastBy(string field)
        {
            return RetryHelper.Retry(() =>
            {
                return OnGetLastBy(field);
            }, RetryCount);
        }

        /// <summary>
        /// Gets the first entry.
        /// </summary>
        public TEntry GetFirst()
        {
            return RetryHelper.Retry(() =>
            {
                return OnGetFirst();
            }, RetryCount);
        }

        /// <summary>
        /// Gets entries from the front.
        /// </summary>
        public IEnumerable<TEntry> GetTop(int count)
        {
            return RetryHelper.Retry(() =>
            {
                return OnGetTop(count);
            }, RetryCount);
        }

        /// <summary>
        /// Inserts a new entry into the collection. Return inserted ID.
        /// </summary>
        public object Insert(TEntry entry)
        {
            return RetryHelper.Retry(() =>
            {
                return OnInsert(entry);
            }, RetryCount);
        }

        /// <summary>
        /// Inserts new entries into the collection.
        /// </summary>
        public void Insert(IEnumerable<TEntry> entries)
        {
            OnInsert(entries);
        }

        /// <summary>
        /// Updates a entry using its key provided from this entry.
        /// </summary>
        public bool Update(TEntry entry)
        {
            return RetryHelper.Retry(() =>
            {
                return OnUpdate(entry);
            }, RetryCount);
        }

        /// <summary>
        /// Updates a entry using given key.
        /// </summary>
        public bool Update(TEntry entry, object key)
        {
            return RetryHelper.Retry(() =>
            {
                return OnUpdate(entry, key);
            }, RetryCount);
        }

        /// <summary>
        /// Validate if this entry is valid.
        /// </summary>
        public bool Validate(TEntry entry)
        {
            return RetryHelper.Retry(() =>
            {
                return OnValidate(entry);
            }, RetryCount);
        }

        #endregion
        #region Implementation
        protected override string OnGetTableName()
        {
            return TypeHelper.GetTypeName<TEntry>();
        }

        protected override string OnGetKeyName()
        {
            return "ID";
        }

        protected virtual object OnInsert(TEntry entry)
        {
            if (OnValidate(entry))
            {
                var id = Entries.Insert(entry);
                OnRemoveOutdateRecord();
                return id.RawValue.ToString();
            }
            return string.Empty;
        }

        protected virtual void OnInsert(IEnumerable<TEntry> entries)
        {
            var targetInsertCount = entries.Count();
            var actualInsertCount = 0;
            var retriedTimes = 1;
            try
            {
                actualInsertCount = Entries.Insert(entries);
            }
            catch { }
            for (; actualInsertCount < targetInsertCount && retriedTimes < RetryCount; retriedTimes++)
            {
                actualInsertCount = Entries.Upsert(entries);
            }
            if (actualInsertCount > 0) { OnRemoveOutdateRecord(); }
        }

        protected virtual bool OnUpdate(TEntry entry)
        {
            return Entries.Update(entry);
        }

        protected virtual bool OnUpdate(TEntry entry, object key)
        {
            return Entries.Update(new BsonValue(key), entry);
        }

        protected virtual bool OnDelete(object key)
        {
            return Entries.Delete(new BsonValue(key));
        }

        protected virtual TEntry OnGet(object key)
        {
            try
            {
                return ReadOnlyEntries.FindById(new BsonValue(key));
            }
            catch (NotSupportedException)
            {
                return Entries.FindById(new BsonValue(key));
            }
        }

        protected virtual TEntry OnGet(int index)
        {
            try
            {
                return ReadOnlyEntries.Find(Query.All(Query.Descending), index, 1).FirstOrDefault();
            }
            catch (NotSupportedException)
            {
                return Entries.Find(Query.All(Query.Descending), index, 1).FirstOrDefault();
            }
        }

        IEnumerable<TEntry> OnGetAll()
        {
            try
            {
                return ReadOnlyEntries.FindAll();
            }
            catch (NotSupportedException)
            {
                return Entries.FindAll();
            }
        }

        protected virtual TEntry OnGetLastBy(string field)
        {
            try
            {
                return ReadOnlyEntries.FindOne(Query.All(field, Query.Descending));
            }
            catch (NotSupportedException)
            {
                return Entries.FindOne(Query.All(field, Query.Descending));
            }
        }

        protected virtual IEnumerable<TEntry> OnGetBy(object value, string field)
        {
            try
            {
                return ReadOnlyEntries.Find(Query.EQ(field, new BsonValue(value)));
            }
            catch (NotSupportedException)
            {
                return Entries.Find(Query.EQ(field, new BsonValue(value)));
            }
        }

        protected virtual TEntry OnGetFirst()
        {
            try
            {
                return ReadOnlyEntries.FindOne(Query.All(Query.Descending));
            }
            catch (NotSupportedException)
            {
                return Entries.FindOne(Query.All(Query.Descending));
            }
        }

        protected virtual IEnumerable<TEntry> OnGetTop(int count)
        {
            try
            {
                return ReadOnlyEntries.Find(Query.All(Query.Ascending), 0, count);
            }
            catch (NotSupportedException)
            {
                return Entries.Find(Query.All(Query.Ascending), 0, count);
            }
        }

        protected override int OnCount(long userVersion)
        {
            if (userVersion != LastCountVersion)
            {
                try
                {
                    LastCount = ReadOnlyEntries.Count();
                }
                catch (NotSupportedException)
                {
                    LastCount = Entries.Count();
                }
            }
            LastCountVersion = userVersion;
            return LastCount;
        }

        protected override bool OnIsEmpty()
        {
            return Count() == 0;
        }

        protected virtual bool OnValidate(TEntry entry)
        {
            return true;
        }
        #endregion
    }

    public abstract class MELDADEXVaultTable : IRMHVaultTable, IRMHComponent
    {
        protected const int RetryCount = 5;

        #region Constructor

        public MELDADEXVaultTable(IRMHVault vault, LiteDatabase liteDA)
        {
            Vault = vault;
            LiteDA = liteDA;
            Header = new MELDADEXVaultTableHeader()
            {
                TableName = TableName,
                Version = 0,
                InMemoryVersion = 0
            };
        }

        #endregion
        #region Property
        protected int LastCount { get; set; }
        protected long LastCountVersion { get; set; } = -1;

        /// <summary>
        /// Get the name of this Table/Entity.
        /// </summary>
        public string TableName => OnGetTableName();

        /// <summary>
        /// Get the name of the  key of this Table/Entity.
        /// </summary>
        public string KeyName => OnGetKeyName();

        /// <summary>
        /// The vault that stores this Table.
        /// </summary>
        public IRMHVault Vault { get; }

        /// <summary>
        /// The core LiteDatabase that have control right to the backend database.
        /// </summary>
        public LiteDatabase LiteDA { get; }
        #endregion

        /// <summary>
        /// Get the limit type of this table, Count or Date.
        /// </summary>
        public MELDADEXVaultTableLimitType LimitType { get; private set; }
        /// <summary>
        /// Get the limit count of this table.
        /// </summary>
        public int LimitCount { get; private set; }
        /// <summary>
        /// Get the limit days of this table.
        /// </summary>
        public System.TimeSpan LimitDays { get; private set; }
        /// <summary>
        /// Get the limit data field of this table.
        /// </summary>
        public string LimitDateField { get; private set; }

        /// <summary>
        /// The header for reading value in this vault at any time through SQL.
        /// </summary>
        public MELDADEXVaultTableHeader Header { get; protected set; }

        #region Implementation
        /// <summary>
        /// Count entries.
        /// </summary>
        public int Count()
        {
            return Count(LastCountVersion + 1);
        }

        public int Count(long userVersion)
        {
            return RetryHelper.Retry(() =>
            {
                return OnCount(userVersion);
            }, RetryCount);
        }

        /// <summary>
        /// Check is table empty.
        /// </summary>
        public bool IsEmpty()
        {
            return RetryHelper.Retry(() =>
            {
                return OnIsEmpty();
            }, RetryCount);
        }

        /// <summary>
        /// Set the limit count of this table.
        /// </summary>
        /// <param name="limitCount">Count</param>
        public void SetLimitCount(int limitCount)
        {
            OnSetLimitCount(limitCount);
        }

        /// <summary>
        /// Set the limit data of this table.
        /// </summary>
        /// <param name="limitDays">Days</param>
        /// <param name="field">Data field go apply this rule, must be a DateTime.</param>
        public void SetLimitDate(System.TimeSpan limitDays, string field)
        {
            OnSetLimitDate(limitDays, field);
        }

        protected virtual void OnSetLimitCount(int limitCount)
        {
            LimitType = MELDADEXVaultTableLimitType.Count;
            LimitCount = limitCount;
            OnRemoveOutdateRecord();
        }

        protected virtual void OnSetLimitDate(System.TimeSpan limitDays, string field)
        {
            LimitType = MELDADEXVaultTableLimitType.Date;
            LimitDays = limitDays;
            LimitDateField = field;
            OnRemoveOutdateRecord();
        }
        #endregion
        #region implementation

        protected virtual void OnRemoveOutdateRecord()
        {
            string queryString = string.Empty;
            switch (LimitType)
            {
                case MELDADEXVaultTableLimitType.Date:
                    queryString = "DELETE " + TableName + " WHERE " + LimitDateField + " < DATE('" + System.DateTime.Now.Subtract(LimitDays).ToString("yyyy-MM-dd") + "')"; // Delete records that's outdated.
                    break;
                case MELDADEXVaultTableLimitType.Count:
                    if (Count() >= LimitCount)
                    {
                        queryString = "DELETE " + TableName + " WHERE _id NOT IN (SELECT TOP " + LimitCount + " _id FROM " + TableName + ")"; // Delete records that's outdated.
                    }
                    break;
            }
            if (!string.IsNullOrWhiteSpace(queryString))
            {
                LiteDA.Execute(queryString);
            }
        }

        /// <summary>
        /// Get the name of this Table/Entity.
        /// </summary>
        protected abstract string OnGetTableName();
        /// <summary>
        /// Get the name of the  key of this Table/Entity.
        /// </summary>
        protected abstract string OnGetKeyName();
        /// <summary>
        /// Count entries.
        /// </summary>
        protected abstract int OnCount(long userVersion);
        /// <summary>
        /// Check is table empty.
        /// </summary>
        protected abstract bool OnIsEmpty();
        #endregion
    }
}
