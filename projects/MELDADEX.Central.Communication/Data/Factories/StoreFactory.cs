/*
 * Returns store IDs for three requests from MELDEZODataManager: all active stores, the stores holding
 * an active catalog entry for a given table and sync GUID, and the stores in a given group. Each
 * query keeps only stores whose Inactive flag is 0 and returns the ID column as a list of
 * integers.
 */
namespace MELDADEX.Central.Data.Factories
{
    using Models;
    using MELDADEX.Framework.Factories;
    using MELDADEX.Framework.Helpers;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class StoreFactory : MELDADEXSqlFactoryBase<StoreModel>
    {
        public override string TableName { get { return "Store"; } }

        public Task<List<int>> GetActiveStores()
        {
            var query = "SELECT [Id] FROM [Store] WHERE [Inactive] = 0";
            return DataHelpers.QueryAsync<int>(this.ConnectionString, query);
        }

        public Task<List<int>> GetCurrentStoresOfGCEntity(string tableName, string syncGuid)
        {
            // The inner join drops catalog rows whose store no longer exists, and both text
            // filters pass through EscapeSqlLiteral first.
            var query =
                    @"
                    SELECT [GlobalCatalog].[StoreId] FROM
                            [GlobalCatalog]
                            INNER JOIN [Store] ON [GlobalCatalog].[StoreId] = [Store].[Id]
                    WHERE   [GlobalCatalog].[IsActive] = 1
                        AND [GlobalCatalog].[TableName] = '" + EscapeSqlLiteral(tableName) + @"'
                        AND [GlobalCatalog].[SyncGuid] = '" + EscapeSqlLiteral(syncGuid) + @"'
                        AND [Store].[Inactive] = 0";

            return DataHelpers.QueryAsync<int>(this.ConnectionString, query);
        }

        public Task<List<int>> GetActiveStoresIdByGroup(int storeGroupID)
        {
            var query = string.Format(@"
                        SELECT [StoreID] FROM [MELDADEX_StoreGroupStoreList]
                            INNER JOIN [Store] ON [MELDADEX_StoreGroupStoreList].[StoreId] = [Store].[Id]
                            WHERE   [MELDADEX_StoreGroupStoreList].[StoreGroupID] = {0}
                            AND     [Store].[Inactive] = 0", storeGroupID);
            return DataHelpers.QueryAsync<int>(this.ConnectionString, query);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote, so ab'c becomes ab''c and stays one literal; null is
            // returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
