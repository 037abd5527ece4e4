/*
 * Reads, validates, repairs and saves the hub config file, and creates a default one. Every service
 * of a hub reads the same file: loading it registers the hub config and each sub-service config by
 * component ID and hands each sub-service the hub values it needs (destination, database and vault
 * connection strings, runtime config, store key, certificate), which its own JSON does not hold.
 * Names and ports of the services it adds are derived from the hub's: the hub port plus 1 to 4.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Communication.Flash.Extensions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Managers
{
    /// <summary>
    /// Components, from the manager base, holds the hub config and each sub-service config keyed by
    /// ComponentID. T is the concrete hub config type read from and written to JSON.
    /// </summary>
    public class MELDADEXFlashConfigManager<T> : MELDADEXManagerBase<Guid, MELDADEXComponentConfig, MELDADEXFlashConfigManagerInitArgument>, IRMHFlashConfigManager<T>
        where T : MELDADEXFlashHubConfig, new()
    {
        #region Properties

        /// <summary>
        /// Used by OnInitialize when the init argument names no file. Derived classes set it.
        /// </summary>
        public virtual string DefaultConfigFile { get; protected set; }

        /// <summary>
        /// Set only after a Reload has read the file, so Save writes back to the file last loaded.
        /// </summary>
        public string ConfigFile { get; private set; }

        public T SpecificHubConfig { get; private set; }

        public MELDADEXFlashHubConfig HubConfig => SpecificHubConfig;

        /// <summary>
        /// Null until a config has been loaded.
        /// </summary>
        public MELDADEXFlashRuntimeConfig RuntimeConfig => SpecificHubConfig?.RuntimeConfig;

        #endregion

        #region Methods

        public void Reload()
        {
            Reload(ConfigFile);
        }

        /// <summary>
        /// Replaces the loaded configs with those of the file.
        /// </summary>
        public void Reload(string configFile)
        {
            // The file is read and shared before anything is unregistered, so a read that throws
            // leaves the previous registrations in place.
            var hubConfig = ReadConfig(configFile);
            ShareHubValues(hubConfig);

            // A snapshot of the keys, because Unregister changes Components during the loop.
            foreach (var key in Components.Keys.ToList())
            {
                Unregister(key);
            }

            ConfigFile = configFile;
            SpecificHubConfig = hubConfig;
            // The hub is registered first, then each sub-service in the order GetSubServices
            // yields them.
            Register(hubConfig.ComponentID, hubConfig);
            foreach (var service in GetSubServices(hubConfig))
            {
                Register(service.ComponentID, service);
            }
        }

        public void Save(T hubConfig)
        {
            SaveAs(hubConfig, ConfigFile);
        }

        public void Save(MELDADEXFlashHubConfig hubConfig)
        {
            SaveAs(hubConfig, ConfigFile);
        }

        public void SaveAs(T hubConfig, string fileName)
        {
            SaveAs((MELDADEXFlashHubConfig)hubConfig, fileName);
        }

        public void SaveAs(MELDADEXFlashHubConfig hubConfig, string fileName)
        {
            // GetFullPath is needed because GetDirectoryName of a bare name such as hub.json
            // returns an empty string, and CreateDirectory throws on that.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            // Written under a MELDADEXGlobalLocker keyed by the file name, the same kind
            // ReadConfig takes.
            using (new MELDADEXGlobalLocker(fileName))
            {
                File.WriteAllText(fileName, hubConfig.Serialize());
            }
        }

        public MELDADEXFlashHubConfig CreateHubConfig()
        {
            return CreateSpecificHubConfig();
        }

        public T CreateSpecificHubConfig()
        {
            return OnCreateHubConfig();
        }

        public void BuildAdditionalServiceConfig(T hubConfig, int currentStoreID, IEnumerable<int> storeIDS)
        {
            OnBuildAdditionalServiceConfig(hubConfig, currentStoreID, storeIDS);
        }

        public void BuildAdditionalServiceConfig(MELDADEXFlashHubConfig hubConfig, int currentStoreID, IEnumerable<int> storeIDS)
        {
            OnBuildAdditionalServiceConfig(hubConfig, currentStoreID, storeIDS);
        }

        /// <summary>
        /// Renames only the loaded hub in memory; nothing is written until Save. Does nothing when
        /// no config is loaded.
        /// </summary>
        public void UpdateHubName(int currentStoreID)
        {
            if (HubConfig != null)
            {
                HubConfig.ServiceName = GetServiceName(new Destination(currentStoreID), "Hub");
            }
        }

        public bool UpdateOutputDestination(T hubConfig, Destination destination, string destinationUrl)
        {
            return OnUpdateOutputDestination(hubConfig, destination, destinationUrl);
        }

        public bool UpdateOutputDestination(MELDADEXFlashHubConfig hubConfig, Destination destination, string destinationUrl)
        {
            return OnUpdateOutputDestination(hubConfig, destination, destinationUrl);
        }

        /// <summary>
        /// A missing file gets a default config; an existing one is read. Either is repaired and
        /// written back. A file that is not a readable config throws and stays as it is.
        /// </summary>
        public async Task ValidateAndRepairConfigFile(string fileName)
        {
            // The repaired file is saved but not reloaded; the registered configs stay as they
            // were until Reload.
            var hubConfig = File.Exists(fileName) ? ReadConfig(fileName) : CreateSpecificHubConfig();
            await OnValidateAndRepairConfigFile(hubConfig);
            SaveAs(hubConfig, fileName);
        }

        /// <summary>
        /// Returns an empty string for a usable config file, otherwise what is wrong with it. With
        /// checkDatabase, the main database must also open.
        /// </summary>
        public string ValidateConfigFile(string fileName, bool checkDatabase = true)
        {
            // Checks run cheapest first with the database last, and only the first problem found
            // is returned.
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return $"The config file {fileName} does not exist";
            }

            T hubConfig;
            try
            {
                hubConfig = ReadConfig(fileName);
            }
            catch (Exception e)
            {
                return $"The config file {fileName} cannot be read: {e.Message}";
            }

            // The null check covers a file whose JSON is just null, which deserializes to a null
            // config.
            if (string.IsNullOrWhiteSpace(hubConfig?.MainDatabaseConnectionString))
            {
                return $"The config file {fileName} has no database connection string";
            }

            if (!hubConfig.InputGateways.Any() || !hubConfig.OutputGateways.Any() || !hubConfig.BoProcessors.Any() ||
                hubConfig.CustomService == null || hubConfig.CustomService.ComponentID == Guid.Empty)
            {
                return $"The config file {fileName} misses some of its services";
            }

            if (checkDatabase)
            {
                try
                {
                    // The connection is opened and disposed at once; this only proves the database
                    // can be reached with that connection string.
                    using (var connection = new SqlConnection(hubConfig.MainDatabaseConnectionString))
                    {
                        connection.Open();
                    }
                }
                catch (Exception e)
                {
                    return $"Cannot connect to the database of {fileName}: {e.Message}";
                }
            }

            return string.Empty;
        }

        #endregion

        #region Overrides

        protected override void OnInitialize(MELDADEXFlashConfigManagerInitArgument argument)
        {
            base.OnInitialize(argument);
            // A blank name falls back to DefaultConfigFile. A missing file makes File.ReadAllText
            // throw here.
            Reload(string.IsNullOrWhiteSpace(argument.ConfigFile) ? DefaultConfigFile : argument.ConfigFile);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Virtual, so a derived manager can change how the file is parsed.
        /// </summary>
        protected virtual T ReadConfig(string configFile)
        {
            using (new MELDADEXGlobalLocker(configFile))
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(configFile));
            }
        }

        /// <summary>
        /// A default hub for central, with no services: BuildAdditionalServiceConfig adds them.
        /// </summary>
        protected virtual T OnCreateHubConfig()
        {
            // Port 6000 means FillService later gives the four services ports 6001 to 6004.
            return new T
            {
                ComponentID = Guid.NewGuid(),
                ServiceName = GetServiceName(Destination.Central, "Hub"),
                Url = "https://localhost",
                Port = 6000,
                Destination = Destination.Central,
                RuntimeConfig = new MELDADEXFlashRuntimeConfig()
            };
        }

        /// <summary>
        /// Gives the hub what a hub must have (ID, name, runtime config) and adds the services,
        /// destinations and vaults it lacks for its own destination and the ones it already sends to.
        /// </summary>
        protected virtual Task OnValidateAndRepairConfigFile(T hubConfig)
        {
            if (hubConfig.ComponentID == Guid.Empty)
            {
                hubConfig.ComponentID = Guid.NewGuid();
            }

            if (string.IsNullOrWhiteSpace(hubConfig.ServiceName))
            {
                hubConfig.ServiceName = GetServiceName(hubConfig.Destination, "Hub");
            }

            hubConfig.RuntimeConfig ??= new MELDADEXFlashRuntimeConfig();

            // The store IDs the hub already sends to, so repairing never drops an existing
            // destination. The hub's own store ID is passed as the current one, so its Destination
            // is set back to the same value.
            var storeIDs = hubConfig.OutputGateways.SelectMany(o => o.Destinations).Select(o => o.Destination.StoreID).ToList();
            OnBuildAdditionalServiceConfig(hubConfig, hubConfig.Destination.StoreID, storeIDs);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the services the hub has and adds the missing ones: one input gateway, one output
        /// gateway, one BO processor and the custom service. A store sends to central; central
        /// sends to each store in storeIDS. Every destination, the own one included, gets a vault.
        /// </summary>
        protected virtual void OnBuildAdditionalServiceConfig(MELDADEXFlashHubConfig hubConfig, int currentStoreID, IEnumerable<int> storeIDS)
        {
            // The hub's destination is overwritten with the store passed in, so this call also
            // re-targets the hub.
            var current = new Destination(currentStoreID);
            hubConfig.Destination = current;
            hubConfig.RuntimeConfig ??= new MELDADEXFlashRuntimeConfig();

            if (!hubConfig.InputGateways.Any())
            {
                hubConfig.InputGateways.Add(new MELDADEXFlashInputGatewayConfig());
            }

            if (!hubConfig.OutputGateways.Any())
            {
                hubConfig.OutputGateways.Add(new MELDADEXFlashOutputGatewayConfig());
            }

            if (!hubConfig.BoProcessors.Any())
            {
                hubConfig.BoProcessors.Add(new MELDADEXFlashBOProcessorConfig());
            }

            hubConfig.CustomService ??= new MELDADEXFlashCustomServiceConfig();

            // Only the first entry of each list is filled. Example: hub port 6000 gives input
            // 6001, output 6002, BO processor 6003 and custom service 6004. A port already
            // non-zero is kept, and any further gateways keep their own values.
            FillService(hubConfig, hubConfig.InputGateways.First(), "Input Gateway", 1);
            FillService(hubConfig, hubConfig.OutputGateways.First(), "Output Gateway", 2);
            FillService(hubConfig, hubConfig.BoProcessors.First(), "BO Processor", 3);
            FillService(hubConfig, hubConfig.CustomService, "Custom Service", 4);

            // A central hub gets each given store except its own, with duplicates removed: store
            // IDs 3, 3 and 7 give stores 3 and 7. A store hub gets central only.
            var destinations = current.IsToCentral
                ? storeIDS.Where(o => o != currentStoreID).Distinct().Select(o => new Destination(o))
                : new[] { Destination.Central };
            foreach (var destination in destinations)
            {
                // A destination found on any output gateway is left alone. New ones go to the
                // first gateway with no URL, which OnUpdateOutputDestination can fill later.
                if (!hubConfig.OutputGateways.Any(o => o.Destinations.ContainsKey(destination)))
                {
                    hubConfig.OutputGateways.First().Destinations.Add(new MELDADEXFlashDestinationConfig
                    {
                        ComponentID = Guid.NewGuid(),
                        Destination = destination
                    });
                }
            }

            // Derived from the hub's own destination when empty, such as Central.DB for central.
            if (string.IsNullOrWhiteSpace(hubConfig.MainVaultConnectionString))
            {
                hubConfig.MainVaultConnectionString = GetVaultConnectionString(current);
            }

            // Prepend adds the hub's own destination, so it gets a vault too. That vault uses
            // MainVaultConnectionString; the others get names such as Store5.DB. Destinations that
            // already have a vault are skipped.
            foreach (var destination in hubConfig.OutputGateways.SelectMany(o => o.Destinations).Select(o => o.Destination).Prepend(current).ToList())
            {
                if (!hubConfig.Vaults.ContainsKey(destination))
                {
                    hubConfig.Vaults.Add(new MELDADEXFlashVaultConfig
                    {
                        ComponentID = Guid.NewGuid(),
                        Destination = destination,
                        ConnectionString = destination == current.StoreID ? hubConfig.MainVaultConnectionString : GetVaultConnectionString(destination)
                    });
                }
            }
        }

        /// <summary>
        /// Returns true when the destination is new or its URL changed; a new destination goes to
        /// the first output gateway.
        /// </summary>
        protected virtual bool OnUpdateOutputDestination(MELDADEXFlashHubConfig hubConfig, Destination destination, string destinationUrl)
        {
            // Looked up by store ID across all output gateways; the first match wins.
            var destinationConfig = hubConfig.OutputGateways.SelectMany(o => o.Destinations).FirstOrDefault(o => o.Destination == destination.StoreID);
            if (destinationConfig == null)
            {
                // With no output gateway there is nowhere to add the destination, so nothing
                // changes and false is returned.
                var outputGateway = hubConfig.OutputGateways.FirstOrDefault();
                if (outputGateway == null)
                {
                    return false;
                }

                outputGateway.Destinations.Add(new MELDADEXFlashDestinationConfig
                {
                    ComponentID = Guid.NewGuid(),
                    Destination = destination,
                    DestinationUrl = destinationUrl
                });
                return true;
            }

            // Same URL: nothing to save. A different URL is replaced and reported as a change.
            if (destinationConfig.DestinationUrl == destinationUrl)
            {
                return false;
            }

            destinationConfig.DestinationUrl = destinationUrl;
            return true;
        }

        /// <summary>
        /// Store 5 gives Store5, central gives Central.
        /// </summary>
        protected virtual string GetDestinationName(Destination destination)
        {
            return destination.IsToCentral ? "Central" : $"Store{destination.StoreID}";
        }

        /// <summary>
        /// Store 5 gives Store 5, central gives Central.
        /// </summary>
        protected virtual string GetDestinationFriendlyName(Destination destination)
        {
            return destination.GetFriendlyName();
        }

        /// <summary>
        /// For example, Central plus Hub gives Central Hub.
        /// </summary>
        protected string GetServiceName(Destination destination, string serviceKind)
        {
            return $"{GetDestinationFriendlyName(destination)} {serviceKind}";
        }

        /// <summary>
        /// For example, store 5 gives Store5.DB and central gives Central.DB.
        /// </summary>
        protected string GetVaultConnectionString(Destination destination)
        {
            return $"{GetDestinationName(destination)}.DB";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills only fields that are empty, so values already set in the file survive a repair. An
        /// empty Url takes the hub's, and a port of 0 becomes the hub port plus portOffset.
        /// </summary>
        private void FillService(MELDADEXFlashHubConfig hubConfig, MELDADEXFlashServiceConfig service, string serviceKind, int portOffset)
        {
            if (service.ComponentID == Guid.Empty)
            {
                service.ComponentID = Guid.NewGuid();
            }

            if (string.IsNullOrWhiteSpace(service.ServiceName))
            {
                service.ServiceName = GetServiceName(hubConfig.Destination, serviceKind);
            }

            if (string.IsNullOrWhiteSpace(service.Url))
            {
                service.Url = hubConfig.Url;
            }

            if (service.Port == 0)
            {
                service.Port = hubConfig.Port + portOffset;
            }
        }

        /// <summary>
        /// Yields input gateways, output gateways, BO processors and then the custom service. A
        /// null custom service is left out.
        /// </summary>
        private static IEnumerable<MELDADEXFlashServiceConfig> GetSubServices(MELDADEXFlashHubConfig hubConfig)
        {
            return hubConfig.InputGateways.Cast<MELDADEXFlashServiceConfig>()
                .Concat(hubConfig.OutputGateways)
                .Concat(hubConfig.BoProcessors)
                .Append(hubConfig.CustomService)
                .Where(o => o != null);
        }

        /// <summary>
        /// Runs on every load and overwrites these fields on each sub-service, so any values a
        /// sub-service's own JSON gives them are replaced by the hub's.
        /// </summary>
        private static void ShareHubValues(MELDADEXFlashHubConfig hubConfig)
        {
            hubConfig.CurrentDestination = hubConfig.Destination;
            foreach (var service in GetSubServices(hubConfig))
            {
                service.CurrentDestination = hubConfig.Destination;
                service.MainDatabaseConnectionString = hubConfig.MainDatabaseConnectionString;
                service.MainVaultConnectionString = hubConfig.MainVaultConnectionString;
                service.RuntimeConfig = hubConfig.RuntimeConfig;
                service.StoreKey = hubConfig.StoreKey;
                service.PfxPath = hubConfig.PfxPath;
                service.PrivateKey = hubConfig.PrivateKey;
            }
        }

        #endregion
    }
}
