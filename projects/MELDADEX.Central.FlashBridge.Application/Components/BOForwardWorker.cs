/*
 * Forwards business object entries stored in a local vault to a hub input gateway from a
 * background worker. Initialize must run first: it opens the vault, builds a handshake for the
 * current destination, creates the input proxy and handshakes once. Each DoWork pass re-handshakes
 * when needed, reads a batch of entries, sends them one at a time and stops at the first failure.
 * The send callback records the ids of accepted packages in processedPackage, and the end of the
 * pass deletes those entries from the vault.
 */
using MELDADEX.Central.Data.Models;
using MELDADEX.Central.FlashBridge.Application.Arguments;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Central.FlashBridge.Application.Components
{
    public class BOForwardWorker : BackgroundWorker, IRMHInitializableComponent<BOForwardWorkerInitArgument>
    {
        private MELDADEXFlashBridgeVault vault;
        private IRMHFlashInputGatewayProxy inputProxy;
        private bool shouldRetryHandshake;
        /// <summary>
        /// Holds the ids of packages the hub accepted that are not yet deleted from the vault. The
        /// send callback adds to it and DeleteProcessedPackage drains it. Ids whose delete fails
        /// stay here for the next pass.
        /// </summary>
        private ConcurrentDictionary<Guid, bool> processedPackage = new();

        public bool   IsInitialized => InitArgument is not null;
        /// <summary>
        /// Reports false while a retry is pending, even if the proxy still says it is handshaked.
        /// It also reports false before Initialize has created the proxy.
        /// </summary>
        public bool   IsConnected   => shouldRetryHandshake ? false : inputProxy?.IsHandshaked ?? false;
        protected BOForwardWorkerInitArgument InitArgument { get; set; }

        public BOForwardWorker()
        {
            WorkerReportsProgress = true;
        }

        public void Initialize(MELDADEXArgument argument)
        {
            // Throws InvalidCastException for any other argument type.
            Initialize((BOForwardWorkerInitArgument)argument);
        }

        public void Initialize(BOForwardWorkerInitArgument argument)
        {
            InitArgument = argument;

            vault = new MELDADEXFlashBridgeVault();
            vault.Initialize(new MELDADEXVaultInitArgument
            {
                Config = new MELDADEXVaultConfig
                {
                    ComponentID      = Guid.NewGuid(),
                    ConnectionString = InitArgument.VaultConnectionString,
                },
                Location = InitArgument.VaultFolder,
                Logger   = InitArgument.Logger,
            });

            // The handshake names the current destination as both sender and target and uses a new
            // package id.
            var handshake = new MELDADEXHandshakeDataTransferObject
            {
                FromDestination = (int)InitArgument.CurrentDestination,
                FromServiceName = "Flash Bridge",
                Destination     = (int)InitArgument.CurrentDestination,
                PackageId       = Guid.NewGuid(),
            } as IRMHHandshakeDataTransferObject;

            inputProxy = new MELDADEXFlashInputGatewayProxy();
            inputProxy.Initialize(new MELDADEXFlashGatewayProxyInitArgument
            {
                ToServiceConfig = new MELDADEXFlashInputGatewayConfig
                {
                    CurrentDestination = InitArgument.CurrentDestination,
                    Url                = InitArgument.HubInputUrl,
                },
                HandshakeDTO = handshake,
                Logger       = InitArgument.Logger,
            });
            // If this handshake fails, the next Process pass sees IsHandshaked false and calls
            // RetryHandshake.
            inputProxy.Handshake();
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // The base call raises the DoWork event before the batch runs.
            base.OnDoWork(e);
            Process();
        }

        private void Process()
        {
            // Retries when the proxy never handshaked or when the last batch got
            // ServiceUnavailable from the hub.
            if (inputProxy.IsHandshaked is false || shouldRetryHandshake)
            {
                RetryHandshake();
            }

            // Without a handshake nothing is sent or deleted, and queued ids wait for a later
            // pass.
            if (inputProxy.IsHandshaked is false)
            {
                return;
            }

            // Entries are sorted oldest first, but only within the fetched batch.
            var list = vault.GetTop<BusinessObjectHolder>(Constants.JobsProcessPerCall)
                            .OrderBy(o => o.Date)
                            .ToList();

            foreach (var entry in list)
            {
                // A 100 ms delay comes before each send. Blocking on the result sends entries
                // strictly one after another.
                var result = Task.Run(async () =>
                {
                    await Task.Delay(100);
                    return await SendToFlashHub(entry);
                }).GetAwaiter().GetResult();

                // The first failure ends the batch and the remaining entries stay in the vault.
                // Only a 503 forces a re-handshake on the next pass; other failures are only
                // logged.
                if (ServiceResults.IsOk(result) is false)
                {
                    if (result.StatusResult == System.Net.HttpStatusCode.ServiceUnavailable)
                    {
                        // The hub is down, we have no need to continue to try another package.
                        shouldRetryHandshake = true;
                    }

                    InitArgument.Logger.Warn(result.StatusMessage);
                    break;
                }
            }

            // Runs after a full batch and after a break, so entries already accepted are removed
            // either way.
            DeleteProcessedPackage();
        }

        /// <summary>
        /// Tries up to three URLs in order. First it tries the proxy's current URL. Next it tries
        /// the hub URL saved in the vault config, if that URL differs. Last it tries the URL
        /// reported by the central model, which is first saved to the config when it differs. For
        /// example: the current URL fails, the config holds the same URL, and the central model
        /// reports a new one, so the config is updated and the new URL is tried. Exceptions are
        /// logged and leave shouldRetryHandshake unchanged.
        /// </summary>
        private void RetryHandshake()
        {
            try
            {
                if (RetryHandshake(inputProxy.ToServiceConfig.Url))
                {
                    shouldRetryHandshake = false;
                    return;
                }

                var config = vault.GetFirst<MELDADEXFlashBridgeConfig>();
                // With no stored config there is nothing else to try, so the retry waits for the
                // next pass.
                if (config is null)
                {
                    return;
                }

                if (config.HubUrl != inputProxy.ToServiceConfig.Url)
                {
                    if (RetryHandshake(config.HubUrl))
                    {
                        shouldRetryHandshake = false;
                        return;
                    }
                }

                // Blocks on the asynchronous lookup of the central model, using the config's
                // connection string.
                var centralModel = AsyncHelper.RunSync(async () => await MELDADEXFlashBridge.GetMELDADEXCentralModel(config.ConnectionString));
                if (centralModel.HubURL != config.HubUrl)
                {
                    config.HubUrl = centralModel.HubURL;
                    vault.Update(config);
                    if (RetryHandshake(config.HubUrl))
                    {
                        shouldRetryHandshake = false;
                    }
                }
            }
            catch (Exception e)
            {
                InitArgument.Logger.Info("Retry handshake failed!");
                InitArgument.Logger.Error(e);
            }
        }

        /// <summary>
        /// The proxy's URL changes before the handshake, so a failed attempt leaves the proxy
        /// pointing at newUrl.
        /// </summary>
        private bool RetryHandshake(string newUrl)
        {
            InitArgument.Logger.Info($"Retry handshake with '{newUrl}'.");
            inputProxy.ToServiceConfig.Url = newUrl;
            inputProxy.Handshake();

            return inputProxy.IsHandshaked;
        }

        private BusinessObjectHolder GetFirstEntry()
        {
            return vault.GetFirst<BusinessObjectHolder>();
        }

        private async Task<IRMHServiceResult> SendToFlashHub(BusinessObjectHolder firstEntry)
        {
            // PackageId comes from SyncGuid, and the callback passes that same id to vault.Delete
            // later.
            var package = new RMHDTOReceiveNewBOPackage(inputProxy)
            {
                PackageId         = firstEntry.SyncGuid,
                BusinessObjectData = firstEntry.Data,
                ToDestination     = firstEntry.Destination,
                PackageName       = firstEntry.BoName,
                FromDestination   = InitArgument.CurrentDestination,
                DataRootType      = firstEntry.DataRootType,
            }.SerializePackage() as IRMHDataTransferObject;

            return await inputProxy.Send(package, OnResponseRequestCompleted);
        }

        /// <summary>
        /// Receives the sent package and its result. Only OK results queue the package id for
        /// deletion.
        /// </summary>
        private void OnResponseRequestCompleted(IRMHDataTransferObject package, IRMHServiceResult result)
        {
            if (ServiceResults.IsOk(result))
            {
                processedPackage.TryAdd(package.PackageId, true);
            }
        }

        private void DeleteProcessedPackage()
        {
            if (processedPackage.Count > 0)
            {
                // All deletes share one vault transaction. Keys are copied to a list first so that
                // removing ids does not disturb the enumeration.
                using (vault.AutoTransaction())
                {
                    var keys = processedPackage.Keys.ToList();
                    foreach (var id in keys)
                    {
                        // An id leaves the set only when the delete reports success; otherwise it
                        // is tried again next pass.
                        if (vault.Delete<BusinessObjectHolder>(id))
                        {
                            processedPackage.TryRemove(id, out _);
                        }
                    }
                }
            }
        }
    }
}
