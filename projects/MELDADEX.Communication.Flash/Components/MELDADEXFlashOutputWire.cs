/*
 * Moves business objects from one destination's vault to that destination's input gateway. The
 * proxy to the remote gateway is created lazily on first access. A config update that changes the
 * destination URL discards the proxy, so the next access rebuilds it. Sending, requesting and
 * forwarding are all skipped until the proxy reports a completed handshake. Outgoing BOs are
 * tracked in two GUID sets: in-flight ones are kept out of later batches until the send callback
 * clears them, and acknowledged ones are deleted from the vault on the next DeleteProcessedPackage
 * call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashOutputWire : MELDADEXFlashComponent<MELDADEXFlashOutputWireInitArgument>, ISupportKeyList<Destination>
    {
        /// <summary>
        /// Null until ToService is first read, and null again after ConfigUpdate discards it.
        /// </summary>
        private IRMHFlashInputGatewayProxy destinationService;
        /// <summary>
        /// Ids of packages the destination acknowledged as OK that still wait for deletion from the
        /// vault; only the keys are used.
        /// </summary>
        private ConcurrentDictionary<Guid, bool> processedPackage = new ConcurrentDictionary<Guid, bool>();
        /// <summary>
        /// SyncGuids of BOs in the current outgoing batch. Only the keys are used, and the whole
        /// set is cleared when the batch callback runs.
        /// </summary>
        private ConcurrentDictionary<Guid, bool> sendingPackage = new ConcurrentDictionary<Guid, bool>();

        public IRMHFlashVault Vault { get; private set; }
        public string InputGatewayUrl { get { return InitArgument.InputGatewayUrl; } }
        public MELDADEXFlashDestinationConfig ToServiceConfig { get { return InitArgument.ToServiceConfig; } }
        public MELDADEXFlashServiceConfig FromServiceConfig { get { return InitArgument.FromServiceConfig; } }
        public IRMHHandshakeDataTransferObject OverseaHandshakeDTO { get { return InitArgument.OverseaHandshakeDTO; } }

        public IRMHFlashInputGatewayProxy ToService
        {
            get
            {
                // The proxy is built from the destination config as it stands at first access, so
                // a URL changed by ConfigUpdate takes effect on the next read.
                if (destinationService is null)
                {
                    destinationService = new MELDADEXFlashInputGatewayProxy();
                    IRMHHandshakeDataTransferObject handshakeDTO = OverseaHandshakeDTO;

                    destinationService.Initialize(new MELDADEXFlashGatewayProxyInitArgument()
                    {
                        ToServiceConfig = new MELDADEXFlashInputGatewayConfig()
                        {
                            Url = ToServiceConfig.DestinationUrl,
                            ComponentID = ToServiceConfig.DestinationServiceId,
                            ServiceName = (string)ToServiceConfig.Destination,
                            CurrentDestination = ToServiceConfig.Destination
                        },
                        HandshakeDTO = handshakeDTO,
                        Logger = Logger,
                        FromServiceID = FromServiceConfig.ComponentID,
                        FromServiceName = FromServiceConfig.ServiceName
                    });
                }
                return destinationService;
            }
        }

        /// <summary>
        /// Reading this property creates the proxy through ToService if it does not exist yet.
        /// </summary>
        public bool IsHandshake { get { return ToService?.IsHandshaked ?? false; } }
        public IRMHServiceResult HandshakeResult { get; private set; }
        public bool IsSending { get; protected set; }

        /// <summary>
        /// The destination is the key under which the gateway's KeyList stores this wire.
        /// </summary>
        public Destination GetKey()
        {
            return ToServiceConfig.Destination;
        }

        public void ForwardDTO(IRMHDataTransferObject dto)
        {
            if (!IsHandshake)
                return;

            ToService?.Send(dto);
        }

        public void DeleteProcessedPackage()
        {
            if (processedPackage.Count > 0)
            {
                // All deletes run inside one vault transaction. A key leaves the set only when its
                // delete succeeds, so a failed delete is retried on the next call, and keys are
                // copied first so entries can be removed while iterating.
                using (Vault.AutoTransaction())
                {
                    foreach (Guid key in processedPackage.Keys.ToList())
                    {
                        if (Vault.Delete<BusinessObjectHolder>(key))
                        {
                            processedPackage.TryRemove(key, out bool value);
                        }
                    }
                }
            }
        }

        public Task<bool> Handshake()
        {
            // The blocking proxy handshake runs on the thread pool and its full result is kept in
            // HandshakeResult. Success means the result status is HTTP 200 OK.
            return Task.Run(() =>
            {
                HandshakeResult = ToService.Handshake();
                return HandshakeResult.StatusResult == HttpStatusCode.OK;
            });
        }

        public bool ConfigUpdate(MELDADEXFlashDestinationConfig newConfig)
        {
            // Only a config for this same destination with a different URL counts as a change. Any
            // other config returns false and leaves the proxy in place.
            if (ToServiceConfig.Destination == (int)newConfig.Destination && ToServiceConfig.DestinationUrl != newConfig.DestinationUrl)
            {
                base.Logger.Info($"New destination url detected for \"{newConfig.Destination}\": {newConfig.DestinationUrl}");
                ToServiceConfig.DestinationUrl = newConfig.DestinationUrl;
                // Disposing and nulling the proxy makes the next ToService read build a new one
                // with the updated URL.
                if (destinationService is not null)
                {
                    destinationService.Dispose();
                    destinationService = null;
                }
                return true;
            }
            return false;
        }

        public void SendoutNewBO()
        {
            if (!IsHandshake)
                return;

            OnSendoutNewBO();
        }

        public void RequestNewBO()
        {
            if (!IsHandshake)
                return;

            OnRequestNewBO();
        }

        protected override void OnInitialize(MELDADEXFlashOutputWireInitArgument argument)
        {
            base.OnInitialize(argument);

            // Each wire uses the vault registered for its own destination.
            Vault = MELDADEXFlashVaultManager.Instance.Get(ToServiceConfig.Destination);
        }

        protected virtual void OnSendoutNewBO()
        {
            // IsSending stays true from the start of a batch until the send callback or an
            // exception resets it, so overlapping calls return early.
            if (IsSending)
                return;

            int packagePending = Vault.Count<BusinessObjectHolder>();
            if (packagePending > 0)
            {
                IsSending = true;
                try
                {
                    // Takes at most OutputGatewayBatchSize BOs, then drops any that are already in
                    // flight or already acknowledged. If none remain, IsSending is cleared and the
                    // method exits.
                    List<BusinessObjectHolder> automations = Vault.GetTopAvailableBO(FromServiceConfig.RuntimeConfig.OutputGatewayBatchSize).ToList();
                    automations = automations.Where(o => !sendingPackage.ContainsKey(o.SyncGuid) && !processedPackage.ContainsKey(o.SyncGuid)).ToList();
                    if (automations.Count == 0)
                    {
                        IsSending = false;
                        return;
                    }

                    List<RMHDTOReceiveNewBOPackage> packages = new List<RMHDTOReceiveNewBOPackage>();
                    List<IRMHDataTransferObject> outgoingDTOs = new List<IRMHDataTransferObject>();
                    foreach (BusinessObjectHolder automation in automations)
                    {
                        sendingPackage.TryAdd(automation.SyncGuid, false);
                        // RemainingPackage is the pending count minus this batch's size. For
                        // example, with 25 pending and 10 in the batch, every package in the batch
                        // carries 15.
                        RMHDTOReceiveNewBOPackage package = new RMHDTOReceiveNewBOPackage(FromServiceConfig).Assign(automation);
                        package.RemainingPackage = packagePending - automations.Count;
                        packages.Add(package);
                        outgoingDTOs.Add(package.SerializePackage());
                    }

                    // The callback pairs DTOs and results by index up to the shorter list. It logs
                    // each pair as Uploaded or UploadFail using the package at the same index,
                    // then records OK ones as processed.
                    ToService.SendMultiple(outgoingDTOs, (List<IRMHDataTransferObject> ps, List<IRMHServiceResult> rs) =>
                    {
                        for (int i = 0; i < Math.Min(ps.Count, rs.Count); i++)
                        {
                            if (ServiceResults.IsOk(rs[i]))
                                Logger.WriteBoEvent(packages[i].FromDestination, ToService.ToDestination, MELDADEXFlashEventStatus.Uploaded, packages[i]);
                            else
                                Logger.WriteBoEvent(packages[i].FromDestination, ToService.ToDestination, MELDADEXFlashEventStatus.UploadFail, packages[i]);

                            OnResponseRequestCompleted(ps[i], rs[i]);
                        }
                        // Clearing the in-flight set and IsSending here lets the next batch start
                        // once this one has been handled.
                        sendingPackage.Clear();
                        IsSending = false;
                    });
                }
                catch (Exception ex)
                {
                    // A failure while building or starting the batch releases IsSending, so a
                    // later call can try again.
                    IsSending = false;
                    Logger.Error(ex);
                }
            }
        }

        protected virtual void OnRequestNewBO()
        {
            // Sends a RequestNewBO package with a fresh id, addressed to this wire's destination,
            // without using any result from the send.
            RMHDTORequestNewBOPackage package = new RMHDTORequestNewBOPackage(FromServiceConfig);
            package.ToDestination = ToServiceConfig.Destination;
            package.PackageId = Guid.NewGuid();
            package.PackageType = MELDADEXFlashDTOPackageType.RequestNewBO;
            IRMHDataTransferObject outgoingDTO = package.SerializePackage();
            ToService.Send(outgoingDTO);
        }

        protected virtual void OnResponseRequestCompleted(IRMHDataTransferObject package, IRMHServiceResult result)
        {
            // Only OK results are recorded, so a failed package stays in the vault and can be
            // picked up again in a later batch.
            if (ServiceResults.IsOk(result))
            {
                processedPackage.TryAdd(package.PackageId, false);
            }
        }
    }
}
