/*
 * Single entry point for headquarters data: it owns one StoreFactory and one ConfigurationFactory,
 * registers them with its base, and forwards each call to the matching factory, returning that
 * factory's task unchanged. The central-mode settings can also be read through a static method
 * that takes an explicit connection string and needs no instance.
 */
namespace MELDADEX.Central.Data.Managers
{
    using MELDADEX.Framework.Arguments;
    using MELDADEX.Framework.Factories;
    using MELDADEX.Framework.Helpers;
    using MELDADEX.Framework.Managers;
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using MELDADEX.Central.Data.Models;
    using System.Threading.Tasks;
    using MELDADEX.Central.Data.Factories;
    using System.Collections.Generic;

    public class MELDEZODataManager : MELDADEXSqlDataManager
    {
        private static MELDEZODataManager instance;

        #region Singleton
        /// <summary>
        /// Created on first read and reused for every later read.
        /// </summary>
        public static MELDEZODataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MELDEZODataManager();
                }

                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Static path that skips the instance and its registered factories and reads from the
        /// given connection string instead.
        /// </summary>
        public static Task<MELDADEXCentralModel> GetMELDADEXCentralModel(string connectionString)
        {
            return ConfigurationFactory.GetMELDADEXCentralModel(connectionString);
        }

        /// <summary>
        /// True only when all five headquarters tables exist: the query counts the matching names,
        /// so with four of them present it returns 4, which differs from 5 and gives false.
        /// </summary>
        public bool IsCentralDatabase()
        {
            var expectTables = new[] { "ITEMDYNAMIC", "HQRECORDDELETEDLOG", "HQCONFIGURATION", "GLOBALCATALOG", "HQUSER" };

            var sqlCheckTableExistence = @"SELECT COUNT(TABLE_NAME) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME IN(
                    " + string.Join(",", expectTables.Select(tbl => string.Format("'{0}'", tbl))) + ")";

            return Convert.ToInt32(DataHelpers.ExecuteScalar(this.ConnectionString, sqlCheckTableExistence)) == expectTables.Count();
        }

        /// <summary>
        /// The flag only shapes the fallback that is returned when no settings row exists.
        /// </summary>
        public Task<MELDADEXCentralModel> GetMELDADEXCentralModel(bool isForceCentralMode = false)
        {
            return this.ConfigurationFactory.GetMELDADEXCentralModel(isForceCentralMode);
        }

        public Task SetMELDADEXCentralModel(MELDADEXCentralModel centralModel)
        {
            return this.ConfigurationFactory.SetMELDADEXCentralModel(centralModel);
        }

        public Task<List<int>> GetActiveStores()
        {
            return this.StoreFactory.GetActiveStores();
        }

        public Task<List<int>> GetCurrentStoresOfGCEntity(string tableName, string syncGuid)
        {
            return this.StoreFactory.GetCurrentStoresOfGCEntity(tableName, syncGuid);
        }

        public Task<List<int>> GetActiveStoresIdByGroup(int storeGroupID)
        {
            return this.StoreFactory.GetActiveStoresIdByGroup(storeGroupID);
        }

        /// <summary>
        /// Auto-property initializers run before any base constructor, so both factories already
        /// exist whenever this override is called.
        /// </summary>
        protected override void OnRegisterFactories()
        {
            this.OnRegisterFactory(this.StoreFactory);
            this.OnRegisterFactory(this.ConfigurationFactory);
        }

        #region Factories
        internal StoreFactory StoreFactory { get; } = new StoreFactory();

        internal ConfigurationFactory ConfigurationFactory { get; } = new ConfigurationFactory();
        #endregion
    }
}
