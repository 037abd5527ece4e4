/*
 * Manager contract whose model operations are generic methods. Each one requires a model type with
 * a parameterless constructor, and together they cover insert, update, delete, first item, new
 * item and filtered or full queries.
 */
using MELDADEX.Framework.Arguments;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHDataManager : IRMHManager
    {
        Task<bool> InsertModel<T>(T model) where T : IRMHDataModel, new();
        Task<bool> UpdateModel<T>(T model) where T : IRMHDataModel, new();
        Task<bool> DeleteModel<T>(T model) where T : IRMHDataModel, new();
        Task<T> GetFirstModel<T>() where T : IRMHDataModel, new();
        T GetNewItem<T>() where T : IRMHDataModel, new();
        Task<IEnumerable<T>> GetItems<T>(Func<T, bool> predicate) where T : IRMHDataModel, new();
        Task<IEnumerable<T>> GetItems<T>() where T : IRMHDataModel, new();
    }
}
