/*
 * Typed data factory that adds delete, predicate filtering and first-item lookup to the untyped
 * members, returning T instead of the model interface.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Arguments;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHDataFactory<T> : IRMHDataFactory where T : IRMHDataModel
    {
        /// <summary>
        /// These overloads sit beside the untyped Insert and Update, so a call with a T argument
        /// binds here.
        /// </summary>
        Task<bool> Insert(T model);

        Task<bool> Update(T model);

        Task<bool> Delete(T model);

        Task<List<T>> GetAll();

        Task<T> GetSpecificItemByKey(object key);

        T GetNewSpecificItem();

        Task<IEnumerable<T>> GetItems(Func<T, bool> predicate);

        Task<IEnumerable<T>> GetItems();

        Task<T> GetFirst();
    }
}
