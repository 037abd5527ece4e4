/*
 * Untyped data factory contract: it inserts and updates models, builds new ones, looks them up by
 * key or all at once, reports whether a table exists, reloads data and clears its cache.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Arguments;
using System.Collections.Generic;
using System.Threading.Tasks;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHDataFactory : IRMHInitializableComponent
    {
        Task<bool> Update(IRMHDataModel model);

        Task<bool> Insert(IRMHDataModel model);

        IRMHDataModel GetNewItem();

        Task<IRMHDataModel> GetItemByKey(object key);

        Task<IEnumerable<IRMHDataModel>> GetAllModels();

        bool HasTable();

        Task ReloadData();

        void CleanCache();
    }
}
