/*
 * Reads the current store ID (from [Configuration], the row the GenerateSyncGuid SQL function also
 * reads) and the active stores (from [Store]) of a store or central database. The overloads without
 * a connection string use the hub configuration loaded in this process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.MVVM;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class StoreListHelper
    {
        private const string CurrentStoreIDQuery = "SELECT TOP(1) [StoreID] FROM [Configuration]";
        private const string ActiveStoresQuery = "SELECT [ID], [Name], [Inactive] FROM [Store] WHERE [Inactive] = 0";

        internal static MELDADEXFlashHubConfig CurrentHubConfig
        {
            get
            {
                if (!ServiceProvider.Instance.IsRegistered<IRMHFlashConfigManager>())
                {
                    throw new InvalidOperationException("No hub configuration is loaded in this process.");
                }

                return ServiceProvider.Instance.GetService<IRMHFlashConfigManager>().HubConfig;
            }
        }

        public static Task<int> GetCurrentStoreID()
        {
            return GetCurrentStoreID(CurrentHubConfig.MainDatabaseConnectionString);
        }

        /// <summary>
        /// A database without a configuration row is the central one (store 0).
        /// </summary>
        public static async Task<int> GetCurrentStoreID(string connectionString)
        {
            var result = await DataHelpers.ExecuteScalarAsync(connectionString, CurrentStoreIDQuery);
            return result == null || result is DBNull ? 0 : Convert.ToInt32(result);
        }

        public static Task<List<int>> GetStoreList(string connectionString)
        {
            return DataHelpers.QueryAsync<int>(connectionString, "SELECT [ID] FROM [Store] WHERE [Inactive] = 0");
        }

        /// <summary>
        /// The active stores of the current database, with the current store first when it is not
        /// one of them (central, store 0, has no [Store] row).
        /// </summary>
        public static List<StoreModel> GetStoreList(int currentStoreID)
        {
            var stores = DataHelpers.Map<StoreModel>(CurrentHubConfig.MainDatabaseConnectionString, ActiveStoresQuery).GetAwaiter().GetResult();
            if (!stores.Any(o => o.ID == currentStoreID))
            {
                stores.Insert(0, new StoreModel { ID = currentStoreID });
            }

            return stores;
        }
    }
}
