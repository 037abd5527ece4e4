using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using LiteDB;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Framework.Structural
{
    public abstract class MELDADEXVault : MELDADEXVault<MELDADEXVaultInitArgument>
    {
    }

    /// <summary>
    /// The readable vault that fetches data from memory and any updating or inserting commands are stored in the memory first. The changed data will not be reflected to the backup file in the hard-disk unless calling the commit method.
    /// Assumption: Read a lot (100,000 within a minute)
    /// Write a few
    /// </summary>
    public abstract class MELDADEXVault<TArgs> : MELDADEXInitializableComponent<TArgs>, IRMHVault
        where TArgs : MELDADEXVaultInitArgument
    {
        private ConcurrentDictionary<Type, IRMHVaultTable> tablesDict = new();

        /// <summary>
        /// Use different read only connect as readOnlyLiteDA.
        /// Set it true if doing something heavier or more frequent then directly storing and fetching something in Vault.
        /// Because in managed system, I noticed if I do something like foreach while constantly calling vault.Insert, it will cause bugs.
        /// </summary>
        public virtual bool UseDifferentReadOnlyDB { get; set; }

        /// <summary>
        /// How many seconds the LiteDB will wait for:
        /// Resource locked by another process.
        /// It could be database is locked, but the locker forgot to release it. Or the locker just didn't release it in time.
        /// </summary>
        protected virtual int TimeOut { get; } = 1;

        /// <summary>
        /// To store the configuration for future use.
        /// </summary>
        public MELDADEXVaultConfig Configuration { get; set; }
        protected abstract void OnInitializeTables();

        /// <summary>
        /// The header for reading value in this vault at any time through SQL.
        /// </summary>
        public MELDADEXVaultHeader Header { get; protected set; }

        private LiteDatabase liteDA;

        /// <summary>
        /// Get the core LiteDatabase, best as singleton.
        /// To start a new database, this must to be initialize before any other logic.
        /// </summary>
        internal LiteDatabase LiteDA
        {
            get
            {
                if (liteDA == null)
                {
                    liteDA = new LiteDatabase(ConnectionString) { Timeout = TimeSpan.FromSeconds(TimeOut) };
                }
                return liteDA;
            }
        }

        private LiteDatabase readOnlyLiteDA;

        /// <summary>
        /// Store a read only LiteDB database connection for read only case.
        /// </summary>
        internal LiteDatabase ReadOnlyLiteDA
        {
            get
            {
                if (UseDifferentReadOnlyDB)
                {
                    if (readOnlyLiteDA == null)
                    {
                        readOnlyLiteDA = new LiteDatabase(ReadOnlyConnectionString) { Timeout = TimeSpan.FromSeconds(TimeOut) };
                    }
                    return readOnlyLiteDA;
                }
                else
                {
                    return LiteDA;
                }
            }
        }

        /// <summary>
        /// The connection string for backend database instance creation.
        /// Normal read and write.
        /// </summary>
        protected ConnectionString ConnectionString { get; private set; }

        /// <summary>
        /// The connection string for backend database instance creation.
        /// Read only.
        /// </summary>
        protected ConnectionString ReadOnlyConnectionString { get; private set; }

        /// <summary>
        /// The name of database file in storage to store the vault data, recommend to use .db as file type.
        /// To apply different conditions to fetch the storage location, override this DataFile, InitializeDatabase.
        /// </summary>
        protected virtual string DataFile => InitArgument.Config.ConnectionString;

        /// <summary>
        /// Create an initialization instance with default settings.
        /// </summary>
        protected MELDADEXVault()
        {
        }

        /// <summary>
        /// Initializes LiteDatabase instance and set up the necessary content in the storage as default.
        /// To change it, override this InitializeDatabase.
        /// </summary>
        /// <exception cref="Exception"></exception>
        protected virtual void OnInitializeDatabase()
        {
            if (string.IsNullOrEmpty(DataFile)) { throw new Exception("MELDADEXFlashVault Error: Database file is not valid."); }

            if (!Directory.Exists(InitArgument.Location))
            {
                Directory.CreateDirectory(InitArgument.Location);
            }

            string filePath = Path.Combine(InitArgument.Location, DataFile);
            string vaultDirectory = InitArgument.Location;

            ConnectionString = new ConnectionString(filePath)
            {
                Connection = ConnectionType.Shared,
                Password = InitArgument.Password
            };

            ReadOnlyConnectionString = new ConnectionString(filePath)
            {
                Connection = ConnectionType.Shared,
                Password = InitArgument.Password,
                ReadOnly = true
            };

            using (var db = new LiteDatabase(ConnectionString) { Timeout = TimeSpan.FromSeconds(1) }) { db.Checkpoint(); }

            int countToWaitLocation = 0;
            while (!File.Exists(filePath) && countToWaitLocation < 10)
            {
                //Waits for the vault to be recognized by system.
                countToWaitLocation++;
                System.Threading.Thread.Sleep(100);
            }
            if (!File.Exists(filePath))
            {
                throw new Exception($"MELDADEXFlashVault Error: Cannot create Database file ({filePath}).");
            }

            if (!OperatingSystem.IsWindows()) return;

            try
            {
                RetryHelper.Retry(() =>
                {
                    var directory = new DirectoryInfo(vaultDirectory);
                    DirectorySecurity acl = directory.GetAccessControl();
                    acl.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                    directory.SetAccessControl(acl);
                }, 10);
            }
            catch (Exception exceptionToCatch)
            {
                throw (exceptionToCatch);
            }

            try
            {
                RetryHelper.Retry(() =>
                {
                    var file = new FileInfo(filePath);
                    FileSecurity acl = file.GetAccessControl();
                    acl.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                    file.SetAccessControl(acl);
                }, 10);
            }
            catch (Exception exceptionToCatch)
            {
                throw (exceptionToCatch);
            }
        }

        protected virtual void OnInitializeTable<TEntry, TTable>()
            where TEntry : IRMHVaultEntry
            where TTable : IRMHVaultTable<TEntry>
        {
            if (!tablesDict.ContainsKey(typeof(TEntry)))
            {
                var table = Activator.CreateInstance(typeof(TTable), this, LiteDA, ReadOnlyLiteDA) as IRMHVaultTable<TEntry>;
                if (table == null)
                {
                    throw new Exception($"Table \"{typeof(TEntry)}\" cannot store \"{TypeHelper.GetTypeName<TEntry>()}\".");
                }
                tablesDict.TryAdd(typeof(TEntry), table);
            }
        }

        protected virtual IRMHVaultTable<TEntry> GetTable<TEntry>() where TEntry : IRMHVaultEntry
        {
            Type type = typeof(TEntry);
            if (!tablesDict.ContainsKey(type))
            {
                throw new Exception($"Table \"{type}\" has not been registered yet.");
            }
            return tablesDict[type] as IRMHVaultTable<TEntry>;
        }

        /// <summary>
        /// Simply lock a boundary with disposable using to auto commit any change to the vault, and then release it.
        /// </summary>
        public IDisposable AutoTransaction()
        {
            LiteDA.BeginTrans();
            return new UsingObject(() =>
            {
                LiteDA.Commit();
            });
        }

        #region Implementation

        /// <summary>
        /// Store the data to the memory, if want to store it to the hard drive(ssd), Commit is required.
        /// </summary>
        public void Insert<TEntry>(TEntry entry) where TEntry : IRMHVaultEntry
        {
            OnInsert(entry);
        }

        /// <summary>
        /// Store the data to the memory, if want to store it to the hard drive(ssd), Commit is required.
        /// </summary>
        public void Insert<TEntry>(IEnumerable<TEntry> entries) where TEntry : IRMHVaultEntry
        {
            OnInsert(entries);
        }

        /// <summary>
        /// Get a list of entries with a given column and matching value.
        /// </summary>
        public IEnumerable<TEntry> GetBy<TEntry>(object value, string field) where TEntry : IRMHVaultEntry
        {
            return OnGetBy<TEntry>(value, field);
        }

        /// <summary>
        /// Get an entity from memory, if it does not exist, fetch the one from the hard drive.
        /// </summary>
        public TEntry Get<TEntry>(object key) where TEntry : IRMHVaultEntry
        {
            return OnGet<TEntry>(key);
        }

        /// <summary>
        /// Get an entity right after the last one you called as long as the current index is in correct range, or the last index for the This function is used after GetFirst or Next to get record by the returned index.
        /// In backend, it uses LiteDB.LiteCollection.Find, which is the most efficient function to search an entry using an index.
        /// It does not store the list of data after any of this function call in this table, the table has no idea either the list has changed or not if there are changes to the list. Wo, it always fetch from the IEnumerable once you call this function.
        /// If the IEnumerable changed while you call Count and Get, your data could be incorrect.
        /// </summary>
        /// <param name="index">Index, which is ID, of the key.</param>
        /// <returns>entry.</returns>
        public TEntry Get<TEntry>(int index) where TEntry : IRMHVaultEntry
        {
            return OnGet<TEntry>(index);
        }

        /// <summary>
        /// Grab the very first entry in this table.
        /// </summary>
        /// <returns>The entry.</returns>
        public TEntry GetFirst<TEntry>() where TEntry : IRMHVaultEntry
        {
            return OnGetFirst<TEntry>();
        }

        /// <summary>
        /// Grab all entries in this table, you should not use this as possible because it will require a lot of time to fetch all the data all the time when being called.
        /// </summary>
        /// <returns>The entries.</returns>
        public IEnumerable<TEntry> GetAll<TEntry>() where TEntry : IRMHVaultEntry
        {
            return OnGetAll<TEntry>();
        }

        /// <summary>
        /// Get specific amounts of data from the beginning of the vault
        /// </summary>
        /// <param name="count">The count of how many data you want to fetch.</param>
        /// <returns>The entries.</returns>
        public IEnumerable<TEntry> GetTop<TEntry>(int count) where TEntry : IRMHVaultEntry
        {
            return OnGetTop<TEntry>(count);
        }

        /// <summary>
        /// Update the entry by given entry. It will use the key stored in the given entry.
        /// </summary>
        /// <param name="entry">The given entry</param>
        public void Update<TEntry>(TEntry entry) where TEntry : IRMHVaultEntry
        {
            OnUpdate(entry);
        }

        /// <summary>
        /// Update the entry by given the key.
        /// </summary>
        public void Update<TEntry>(TEntry entry, object key) where TEntry : IRMHVaultEntry
        {
            OnUpdate(entry, key);
        }

        /// <summary>
        /// Delete an entry by key
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Result of the deletion.</returns>
        public bool Delete<TEntry>(object key) where TEntry : IRMHVaultEntry
        {
            return OnDelete<TEntry>(key);
        }

        /// <summary>
        /// Delete an entry by the given key.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns>Result of the deletion.</returns>
        public bool Delete<TEntry>(TEntry entry, object key) where TEntry : IRMHVaultEntry
        {
            return OnDelete(entry, key);
        }

        /// <summary>
        /// Count the amount of entries in this table.
        /// </summary>
        /// <returns>The amount.</returns>
        public int Count<TEntry>() where TEntry : IRMHVaultEntry
        {
            return OnGetCount<TEntry>();
        }

        /// <summary>
        /// Get the time this vault was last modified.
        /// </summary>
        /// <returns>The last write time of the local backup file.</returns>
        public long UserVersion()
        {
            return OnGetUserVersion();
        }

        /// <summary>
        /// Prevent multiple vault service accessing the same vault at a time.
        /// Example:
        /// void Foo() {
        ///     using (vault.Lock()) {
        ///         vault.Get...; // Get some value from the vault
        ///         vault.Insert...; // Or insert some content into the vault
        ///     }
        /// }
        /// </summary>
        public IDisposable Lock(Guid id)
        {
            return RetryHelper.Retry(() => new MELDADEXGlobalLocker(string.Format("Vault = {0}", id), 5000), 10);
        }

        /// <summary>
        /// Get the last entry ordered by the given field.
        /// </summary>
        public TEntry GetLastBy<TEntry>(string field) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().GetLastBy(field);
        }

        #endregion
        #region implementation

        /// <summary>
        /// Default Initialization sequence.
        /// </summary>
        /// <param name="argument">Vault initialization argument</param>
        /// <exception cref="Exception"></exception>
        protected override void OnInitialize(TArgs argument)
        {
            base.OnInitialize(argument);

            Configuration = InitArgument.Config;

            OnInitializeDatabase();
            OnInitializeTables();
        }

        protected virtual void OnInsert<TEntry>(TEntry entry) where TEntry : IRMHVaultEntry
        {
            GetTable<TEntry>().Insert(entry);
        }

        protected virtual void OnInsert<TEntry>(IEnumerable<TEntry> entries) where TEntry : IRMHVaultEntry
        {
            GetTable<TEntry>().Insert(entries);
        }

        protected virtual TEntry OnGet<TEntry>(object key) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().Get(key);
        }

        protected virtual TEntry OnGet<TEntry>(int index) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().Get(index);
        }

        protected virtual IEnumerable<TEntry> OnGetTop<TEntry>(int count) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().GetTop(count);
        }

        protected virtual TEntry OnGetFirst<TEntry>() where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().GetFirst();
        }

        protected virtual IEnumerable<TEntry> OnGetAll<TEntry>() where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().GetAll();
        }

        protected virtual IEnumerable<TEntry> OnGetBy<TEntry>(object value, string field) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().GetBy(value, field);
        }

        protected virtual void OnUpdate<TEntry>(TEntry entry) where TEntry : IRMHVaultEntry
        {
            GetTable<TEntry>().Update(entry);
        }

        protected virtual void OnUpdate<TEntry>(TEntry entry, object key) where TEntry : IRMHVaultEntry
        {
            GetTable<TEntry>().Update(entry, key);
        }

        protected virtual bool OnDelete<TEntry>(object key) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().Delete(key);
        }

        protected virtual bool OnDelete<TEntry>(TEntry entry, object key) where TEntry : IRMHVaultEntry
        {
            return GetTable<TEntry>().Delete(key);
        }

        protected virtual int OnGetCount<TEntry>() where TEntry : IRMHVaultEntry
        {
            IRMHVaultTable table = GetTable<TEntry>();
            return table.Count();
        }

        protected virtual long OnGetUserVersion()
        {
            var file = new FileInfo(ConnectionString.Filename);
            return file.LastWriteTimeUtc.Ticks;
        }
        #endregion
    }
}
