/*
 * Contract for a store of typed entries. Its methods are generic over the entry type and insert
 * entries, fetch them by key, position or field value, or as the first, top or last one, and also
 * update, delete and count them.
 */
using System;
using System.Collections.Generic;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHVault : IRMHComponent
    {
        /// <summary>
        /// Both methods return IDisposable handles, so a caller can scope them with a using block.
        /// </summary>
        IDisposable AutoTransaction();
        IDisposable Lock(Guid id);
        void Insert<TEntry>(TEntry entry)
            where TEntry : IRMHVaultEntry;
        void Insert<TEntry>(IEnumerable<TEntry> entries)
            where TEntry : IRMHVaultEntry;
        TEntry Get<TEntry>(object key)
            where TEntry : IRMHVaultEntry;
        TEntry Get<TEntry>(int index)
            where TEntry : IRMHVaultEntry;
        IEnumerable<TEntry> GetAll<TEntry>()
            where TEntry : IRMHVaultEntry;
        IEnumerable<TEntry> GetBy<TEntry>(object value, string field)
            where TEntry : IRMHVaultEntry;
        TEntry GetFirst<TEntry>()
           where TEntry : IRMHVaultEntry;
        IEnumerable<TEntry> GetTop<TEntry>(int count)
            where TEntry : IRMHVaultEntry;
        void Update<TEntry>(TEntry entry)
            where TEntry : IRMHVaultEntry;
        /// <summary>
        /// Vault Update returns nothing, while Delete reports success as a bool.
        /// </summary>
        void Update<TEntry>(TEntry entry, object key)
            where TEntry : IRMHVaultEntry;
        bool Delete<TEntry>(object key)
            where TEntry : IRMHVaultEntry;
        bool Delete<TEntry>(TEntry entry, object key)
            where TEntry : IRMHVaultEntry;
        int Count<TEntry>()
            where TEntry : IRMHVaultEntry;

        TEntry GetLastBy<TEntry>(string field)
            where TEntry : IRMHVaultEntry;
    }
}

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Vault initialized with its own vault init argument.
    /// </summary>
    public interface IRMHVault<TArgs> : IRMHVault, IRMHInitializableComponent<TArgs>
        where TArgs : MELDADEXVaultInitArgument
    {
    }
}
