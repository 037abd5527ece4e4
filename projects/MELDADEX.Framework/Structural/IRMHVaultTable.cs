/*
 * Table contract in two layers. The untyped one exposes name, header, key name, counts and an
 * optional size limit, set either as a count or as an age on a date field. The typed one adds
 * insert, lookup, update and delete for its entry type.
 */
using System;
using System.Collections.Generic;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHVaultTable : IRMHComponent
    {
        string TableName { get; }
        MELDADEXVaultTableHeader Header { get; }
        string KeyName { get; }
        MELDADEXVaultTableLimitType LimitType { get; }
        int LimitCount { get; }
        TimeSpan LimitDays { get; }
        string LimitDateField { get; }

        int Count();

        int Count(long userVersion);

        bool IsEmpty();

        void SetLimitCount(int limitCount);

        /// <summary>
        /// The date limit is given as a TimeSpan together with the name of the field it applies to.
        /// </summary>
        void SetLimitDate(TimeSpan limitDate, string feild);
    }

    public interface IRMHVaultTable<TEntry> : IRMHVaultTable
        where TEntry : IRMHVaultEntry
    {
        /// <summary>
        /// Insert returns an object here, while the vault's Insert returns nothing.
        /// </summary>
        object Insert(TEntry entry);

        void Insert(IEnumerable<TEntry> entries);

        TEntry Get(object key);

        TEntry Get(int index);

        IEnumerable<TEntry> GetBy(object value, string field);

        IEnumerable<TEntry> GetAll();

        TEntry GetFirst();

        IEnumerable<TEntry> GetTop(int count);

        bool Update(TEntry entry);

        bool Update(TEntry entry, object key);

        bool Delete(object key);

        TEntry GetLastBy(string field);
    }
}
