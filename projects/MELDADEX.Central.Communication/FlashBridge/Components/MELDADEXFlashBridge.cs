/*
 * Queues business objects and commands as compressed entries in a per-store local vault, and makes
 * sure the separate bridge application runs to forward them. Initialize must run first: it sets
 * the store identity, the bridge mutex name, the application path, logging, the SQL data manager
 * and the vault. Each public add call resolves and compresses its payload, then uses one private
 * insert path. That path checks the application file, triggers the start check and inserts a
 * BusinessObjectHolder. The start check saves the connection string and hub URL to the vault
 * config, then launches the application with the store ID.
 */
using LiteDB;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Data;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Central.FlashBridge.Arguments;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MELDADEX.Central.FlashBridge.Components
{
    public class MELDADEXFlashBridge : MELDADEXInitializableComponent<MELDADEXFlashBridgeInitArgument>
    {
        private static MELDADEXFlashBridge instance;
        /// <summary>
        /// Created lazily on first access; the constructor is public, so other instances can still
        /// be made.
        /// </summary>
        public static MELDADEXFlashBridge Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MELDADEXFlashBridge();
                }
                return instance;
            }
        }

        public String ConnectionString { get { return InitArgument.ConnectionString; } }
        public int StoreId { get { return InitArgument.StoreID; } }
        public bool IsServerSide { get; private set; }
        public Destination OriginalSource { get; private set; }

        public String BridgeAppName { get; private set; }

        public bool IsInTransaction { get; private set; }

        /// <summary>
        /// Default is a FlashBridgeApplication subfolder beside this assembly holding
        /// MELDADEX.Central.FlashBridge.Application.exe; OnInitialize may replace it with a path
        /// from the registry.
        /// </summary>
        String appPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Constants.BridgeAppFolderPath ?? "", Constants.GetBridgeAppName() + ".exe");

        MELDADEXFlashBridgeVault vault;

        readonly LazyAction checkAndStartBridgeAppAction;

        public MELDADEXFlashBridge()
        {
            // Queue calls trigger this action instead of calling CheckAndStartBridgeApp directly;
            // it is built with a three-second span.
            checkAndStartBridgeAppAction = new LazyAction(TimeSpan.FromSeconds(3), CheckAndStartBridgeApp);
        }

        public static Task<MELDADEXCentralModel> GetMELDADEXCentralModel(String connectionString)
        {
            return MELDEZODataManager.GetMELDADEXCentralModel(connectionString);
        }

        public async Task<MELDADEXCentralModel> GetMELDADEXCentralModel()
        {
            return await MELDEZODataManager.Instance.GetMELDADEXCentralModel();
        }

        public Task AddJobToHolder(BusinessObject businessObject)
        {
            return this.AddJobToHolder(businessObject, Destination.FromString(businessObject.Destination));
        }

        public async Task AddJobToHolder(BusinessObject businessObject, Destination destination)
        {
            // A business object with no jobs is dropped silently: no entry is written and no start
            // check is triggered.
            if (businessObject.Jobs.Count == 0)
            {
                return;
            }

            // For a global catalog destination whose entity is still empty, the entity is filled
            // from the first job's table and its SyncGuid field value; if that field is missing,
            // the destination is left as it is.
            if (destination.IsGlobalCatalog)
            {
                if (destination.GetGlobalCatalogEntity().IsEmpty())
                {
                    var job = businessObject.Jobs[0];
                    var field = job.Fields.FirstOrDefault(o => o.Name == "SyncGuid");
                    if (field != null)
                    {
                        var table = job.Table;
                        var value = field.Value;
                        destination.SetGlobalCatalogEntity(table, value);
                    }
                }
            }

            // The queue key comes from SyncGuidHelpers for this store's ID, not from the business
            // object's own SyncGuid field.
            var syncGuid = SyncGuidHelpers.GenerateSyncGuid(StoreId);
            // The destination is written onto the object before compression, so the stored payload
            // carries the resolved destination.
            businessObject.Destination = destination;
            await AddJobToHolder(DataStringHelper.Compress(businessObject), businessObject.Name, destination, syncGuid, DataRootType.BusinessObject, businessObject.Group);
        }

        /// <summary>
        /// Blocking twin of the async overload with the same checks. It passes no group, so its
        /// entries keep an empty GroupId and HasGroup returns false.
        /// </summary>
        public void AddJobToHolderSync(BusinessObject businessObject, Destination destination)
        {
            if (businessObject.Jobs.Count == 0)
            {
                return;
            }

            if (destination.IsGlobalCatalog)
            {
                if (destination.GetGlobalCatalogEntity().IsEmpty())
                {
                    var job = businessObject.Jobs[0];
                    var field = job.Fields.FirstOrDefault(o => o.Name == "SyncGuid");
                    if (field != null)
                    {
                        var table = job.Table;
                        var value = field.Value;
                        destination.SetGlobalCatalogEntity(table, value);
                    }
                }
            }

            var syncGuid = SyncGuidHelpers.GenerateSyncGuid(StoreId);
            businessObject.Destination = destination;
            AddJobToHolderSync(DataStringHelper.Compress(businessObject), businessObject.Name, destination, syncGuid, DataRootType.BusinessObject);
        }

        [Obsolete]
        public async Task AddJobToHolder(String compressedString, Destination destination)
        {
            // A raw compressed string can't have its global catalog entity filled in, so the
            // central side (store 0) refuses it. The entry is queued with an empty BoName.
            if (IsServerSide && destination.IsGlobalCatalog)
            {
                throw new Exception("Cannot add Compressed sting to Global Catalog. Use Business Object instead.");
            }

            var syncGuid = SyncGuidHelpers.GenerateSyncGuid(StoreId);
            await AddJobToHolder(compressedString, string.Empty, destination, syncGuid);
        }

        /// <summary>
        /// Compresses the command name and parameter together and stores them as
        /// DataRootType.Command; here the caller supplies the sync GUID.
        /// </summary>
        public Task AddCommandToHolder(String commandName, BusinessCommandParameter commandParameter, Destination destination, Guid syncGuid)
        {
            return AddJobToHolder(DataStringHelper.Compress(commandName, commandParameter), commandName, destination, syncGuid, DataRootType.Command);
        }

        #region Bridge vs Application

        /// <summary>
        /// The application-file check and the start trigger run on the caller's thread before the
        /// task is created. A missing application therefore throws straight from this call instead
        /// of faulting the returned task.
        /// </summary>
        private Task AddJobToHolder(String compressedString, string boName, Destination destination, Guid syncGuid, DataRootType dataRootType = DataRootType.BusinessObject, BusinessObjectGroup group = null)
        {

            if (!File.Exists(appPath))
            {
                Logger.Warn("Cannot start MELDADEX Flash Bridge Application. Flash Bridge Application does not exists.");
                throw new Exception("Flash Bridge Application does not exists.");
            }

            checkAndStartBridgeAppAction.Trigger();

            return Task.Run(() =>
            {
                BusinessObjectHolder entry = new BusinessObjectHolder() { Data = compressedString, BoName = boName, Destination = destination, SyncGuid = syncGuid, Source = StoreId, DataRootType = dataRootType };
                // Group fields are copied only for a group with a non-empty Id; otherwise the
                // entry stays ungrouped.
                if (group != null)
                {
                    if (group.Id != Guid.Empty)
                    {
                        entry.GroupId = group.Id;
                        entry.WaitForGroup = group.WaitForAllPackages;
                        entry.GroupName = group.Name;
                        entry.TotalGroupPackage = group.TotalGroupPackages;
                        entry.GroupFeedbackPath = group.FeedbackPath;
                    }
                }
                try
                {
                    vault.Insert(entry);
                }
                catch (LiteException e)
                {
                    // A LiteException with error code 110 is swallowed, so the task completes
                    // without error. Any other LiteException is rethrown without logging, while
                    // other exceptions are logged and then rethrown.
                    if (e.ErrorCode == 110)
                    {
                        //Nothing
                    }
                    else
                    {
                        throw e;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    throw e;
                }
            });
        }

        private void AddJobToHolderSync(String compressedString, string boName, Destination destination, Guid syncGuid, DataRootType dataRootType = DataRootType.BusinessObject)
        {

            if (!File.Exists(appPath))
            {
                Logger.Warn("Cannot start MELDADEX Flash Bridge Application. Flash Bridge Application does not exists.");
                throw new Exception("Flash Bridge Application does not exists.");
            }

            checkAndStartBridgeAppAction.Trigger();

            BusinessObjectHolder entry = new BusinessObjectHolder() { Data = compressedString, BoName = boName, Destination = destination, SyncGuid = syncGuid, Source = StoreId, DataRootType = dataRootType };
            try
            {
                vault.Insert(entry);
            }
            catch (LiteException e)
            {
                if (e.ErrorCode == 110)
                {
                    //Nothing
                }
                else
                {
                    throw e;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Set while a start attempt is running, so that overlapping checks return early; cleared
        /// when the attempt's using block ends.
        /// </summary>
        bool loadingFBA = false;

        private void CheckAndStartBridgeApp()
        {
            // Does nothing while the bridge's mutex can be opened.
            if (!Constants.IsAlive(BridgeAppName))
            {

                if (loadingFBA)
                {
                    return;
                }

                // The action given to UsingObject clears loadingFBA when the block exits,
                // including through each early return below.
                using (new UsingObject(() =>
                {
                    loadingFBA = false;
                }))
                {

                    // After a one-second wait the mutex is checked again, so an application that
                    // came up in the meantime isn't started twice.
                    Thread.Sleep(1000);
                    loadingFBA = true;

                    if (Constants.IsAlive(BridgeAppName))
                    {
                        return;
                    }

                    MELDADEXCentralModel sys = AsyncHelper.RunSync(async () => await GetMELDADEXCentralModel());
                    if (sys == null)
                    {
                        Logger.Warn("Cannot start MELDADEX Flash Bridge Application. Cannot get Central mode from Database. Please start MELDADEX Central Service at least 1 time.");
                        return;
                    }

                    // A store database needs CentralMode turned on; the central database is exempt
                    // from this test.
                    if (!MELDEZODataManager.Instance.IsCentralDatabase() && !sys.CentralMode)
                    {
                        Logger.Warn("Cannot start MELDADEX Flash Bridge Application. Store Database haven't enable Central mode.");
                        return;
                    }

                    if (String.IsNullOrWhiteSpace(sys.HubURL))
                    {
                        Logger.Warn("Cannot start MELDADEX Flash Bridge Application. The Input gateway URL is empty.");
                        return;
                    }

                    // Only the first config record is used. It is created on the first start and
                    // overwritten on later ones, so it holds the current connection string, store
                    // destination and hub URL. The config table compresses ConnectionString on
                    // write and changes this object in place.
                    MELDADEXFlashBridgeConfig config = vault.GetFirst<MELDADEXFlashBridgeConfig>();
                    bool renew = config == null;

                    if (config == null)
                    {
                        config = new MELDADEXFlashBridgeConfig();
                    }

                    config.ConnectionString = ConnectionString;
                    config.CurrentDestination = new Destination(StoreId);
                    config.HubUrl = sys.HubURL;

                    if (renew)
                    {
                        vault.Insert(config);
                    }
                    else
                    {
                        vault.Update(config);
                    }

                    if (File.Exists(appPath))
                    {
                        try
                        {
                            // The store ID is the only argument passed. A launch failure is logged
                            // and not rethrown.
                            Process.Start(appPath, StoreId.ToString());
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                        }
                    }
                }
            }
        }

        public IDisposable AutoTransaction()
        {
            return new UsingObject(new Action(() =>
            {}));
        }

        protected override void OnInitialize(MELDADEXFlashBridgeInitArgument argument)
        {
            base.OnInitialize(argument);

            // Store 0 is the central side; any other ID is a store.
            IsServerSide = StoreId == 0;
            OriginalSource = new Destination(StoreId);

            // For store 5 this yields the mutex name ending in " - 5" that CheckAndStartBridgeApp
            // probes.
            BridgeAppName = Constants.GetBridgeAppName(StoreId);

            //Get path from register
            try
            {
                // A non-blank registry value replaces the default application path; any error
                // while reading it is ignored and the default is kept.
                var installerRegisterPath = RegistryHelper.GetMELDADEXValue("MELDADEX Central Flash Bridge", "Path");
                if (installerRegisterPath != null && !String.IsNullOrWhiteSpace(installerRegisterPath.ToString()))
                {
                    appPath = installerRegisterPath.ToString();
                }
            }
            catch { }

            #region Logger

            var loggerInitArgument = new MELDADEXLoggerInitArgument()
            {
                SourceName = "MELDEZO Flash Bridge Library",
                Folder = Constants.LogFolder,
                FileName = "MELDEZOFlashBridgeLibrary"
            };

            //Initial new core Logger
            MELDADEXFlashBridgeLogger.Instance.Initialize(loggerInitArgument);

            #endregion Logger

            argument.Logger = MELDADEXFlashBridgeLogger.Instance;

            // The start check reads the central model and IsCentralDatabase through this manager,
            // so it has to be initialized here.
            MELDEZODataManager.Instance.Initialize(new MELDADEXSqlDataManagerInitArgument() { ConnectionString = ConnectionString, Logger = Logger });

            vault = new MELDADEXFlashBridgeVault();

            // Each store gets its own vault file in VaultFolder, so stores on one machine don't
            // share a queue; a new ComponentID is generated on every initialization.
            vault.Initialize(new MELDADEXVaultInitArgument() { Config = new MELDADEXVaultConfig() { ComponentID = Guid.NewGuid(), ConnectionString = Constants.GetVaultConnectionString(StoreId) }, Location = Constants.VaultFolder, Logger = Logger });
        }
        #endregion Bridge vs Application
    }

    public class MELDADEXFlashBridgeLogger : MELDADEX.Communication.Flash.Logger.MELDADEXFlashLogger
    {
        private static MELDADEXFlashBridgeLogger instance;
        /// <summary>
        /// Hides the base logger's Instance with a lazily created instance of this type, which
        /// OnInitialize assigns as the library's logger.
        /// </summary>
        public static new MELDADEXFlashBridgeLogger Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new MELDADEXFlashBridgeLogger();
                }
                return instance;
            }
        }

        public MELDADEXFlashBridgeLogger() : base()
        {

        }
    }
}
