/*
 * Typed data factory over a SQL table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHSqlFactory<T> : IRMHDataFactory<T> where T : IRMHDataModel
    {
        string TableName { get; }

        Task<bool> Delete(IEnumerable<T> models);
    }
}
