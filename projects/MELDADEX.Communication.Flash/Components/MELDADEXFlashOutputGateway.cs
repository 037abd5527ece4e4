/*
 * Drives outbound delivery to remote input gateways. During initialization it builds one output
 * wire per configured destination, keyed by that destination, and then registers a retrying
 * handshake timer. Handshakes run on every wire in parallel. A wire whose handshake succeeds right
 * away requests new business objects and sends out its own. Each package-processing cycle first
 * purges acknowledged packages from the wires' vaults, then processes incoming packages, and after
 * more than ten idle seconds pushes pending work to ready wires. Config updates and the move to
 * Ready both call ForceElapsed on the handshake timer.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.PackageProcessors;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashOutputGateway : MELDADEXFlashGateway<MELDADEXFlashOutputGatewayConfig, MELDADEXFlashOutputGatewayInitArgument>, IRMHFlashOutputGateway
    {
        /// <summary>
        /// Measures how long processing has been idle. It is started on the first idle cycle and
        /// reset when a package is processed or an idle send fires.
        /// </summary>
        private Stopwatch IdleWatch = new Stopwatch();
        /// <summary>
        /// Idle threshold in milliseconds, compared against IdleWatch.ElapsedMilliseconds.
        /// </summary>
        private const int IdleOutputInterval = 10000;

        protected KeyList<Destination, MELDADEXFlashOutputWire> OutputWires { get; } = new KeyList<Destination, MELDADEXFlashOutputWire>();
        public string InputGatewayUrl { get { return InitArgument.InputGatewayUrl; } }
        /// <summary>
        /// Calls WireHandshake at the configured retry interval. It is created and registered in
        /// OnInitialize, so it is null before initialization.
        /// </summary>
        protected PassiveTimer HandshakeTimer { get; private set; }

        #region IRMHFlashOutputGateway
        public MELDADEXFlashOutputWire GetOutputWire(Destination destination)
        {
            return OutputWires[destination];
        }
        public void AfterConfigUpdated()
        {
            Logger.Info("Config Updated");
            HandshakeTimer.ForceElapsed(TimeSpan.FromSeconds(5));
        }
        public void ForwardDTO(IRMHDataTransferObject dto)
        {
            // The key is built from the DTO's destination number, and a DTO whose destination has
            // no wire is dropped without notice.
            Destination toDestination = new Destination(dto.Destination);
            if (OutputWires.ContainsKey(toDestination))
            {
                OutputWires[new Destination(dto.Destination)]?.ForwardDTO(dto);
            }
        }
        public void SendoutNewBO(int destination)
        {
            this.OnSendoutNewBO(destination);
        }
        public virtual void WireHandshake()
        {
            Logger.Info("Wire Handshake");
            this.OnWireHandshake();
        }
        #endregion

        #region Event
        protected override bool OnProcessPackage()
        {
            // Acknowledged packages are purged from every wire's vault before any new package is
            // processed.
            DeleteProcessedPackage();
            if (base.OnProcessPackage())
            {
                IdleWatch.Reset();
            }
            else
            {
                // For example, the first idle cycle starts the watch and later idle cycles only
                // compare. Once more than 10000 ms have passed, pending BOs are sent and the watch
                // is reset, so the next idle cycle starts it again.
                if (!IdleWatch.IsRunning)
                {
                    IdleWatch.Start();
                }
                else if (IdleWatch.ElapsedMilliseconds > IdleOutputInterval)
                {
                    this.OnSendoutNewBO();
                    IdleWatch.Reset();
                }
                // The delay happens only on idle cycles, so while packages keep arriving the loop
                // runs without pausing.
                AsyncHelper.DelaySync(CheckUpdateInterval);
            }
            // Reports true whether or not a package was processed on this cycle.
            return true;
        }
        protected override void OnInitialize(MELDADEXFlashOutputGatewayInitArgument argument)
        {
            base.OnInitialize(argument);
            // Each wire gets the shared logger, this gateway's config as its source config, and a
            // handshake DTO built for its own destination.
            foreach (MELDADEXFlashDestinationConfig flashDestination in argument.Config.Destinations)
            {
                MELDADEXFlashOutputWire flashOutputWire = new MELDADEXFlashOutputWire();
                flashOutputWire.Initialize(new MELDADEXFlashOutputWireInitArgument()
                {
                    ToServiceConfig = flashDestination,
                    InputGatewayUrl = argument.InputGatewayUrl,
                    Logger = Logger,
                    FromServiceConfig = argument.Config,
                    OverseaHandshakeDTO = BuildOverseaHandshakeDTO(flashDestination)
                });
                OutputWires.Add(flashOutputWire);
            }
            // The timer is created only after every wire has been added, so its WireHandshake
            // callback iterates the complete wire list.
            HandshakeTimer = new PassiveTimer(TimeSpan.FromSeconds(Configuration.RuntimeConfig.OverseaHandshakeRetryInterval), WireHandshake);
            this.RegisterTimer(HandshakeTimer);
        }
        protected override void OnUpdateState(MELDADEXFlashServiceState newState, string description)
        {
            base.OnUpdateState(newState, description);
            if (newState == MELDADEXFlashServiceState.Ready)
            {
                // On reaching Ready, ForceElapsed is called on the handshake timer with a
                // five-second span, the same call made after a config update.
                HandshakeTimer.ForceElapsed(TimeSpan.FromSeconds(5));
            }
        }
        protected override void RegisterPackageProcessors()
        {
            base.RegisterPackageProcessors();

            PackageProcessors.RegisterProcessor(new MELDADEXFlashOutputConfigUpdatedProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashOutputRequestNewBoProcessor());
            // The four BO package types share one forwarding processor type, and each type is
            // registered with its own instance.
            PackageProcessors.RegisterProcessor(MELDADEXFlashDTOPackageType.NotifyNewBO, new MELDADEXFlashOutputForwardBoProcessor());
            PackageProcessors.RegisterProcessor(MELDADEXFlashDTOPackageType.ReceiveNewBO, new MELDADEXFlashOutputForwardBoProcessor());
            PackageProcessors.RegisterProcessor(MELDADEXFlashDTOPackageType.FeedbackBoStatus, new MELDADEXFlashOutputForwardBoProcessor());
            PackageProcessors.RegisterProcessor(MELDADEXFlashDTOPackageType.FeedbackBoGroupStatus, new MELDADEXFlashOutputForwardBoProcessor());
        }
        #endregion

        #region Virtual method
        protected virtual void OnWireHandshake()
        {
            List<Task> tasks = new List<Task>();
            foreach (MELDADEXFlashOutputWire wire in OutputWires)
            {
                tasks.Add(Task.Run(async () =>
                {
                    // A wire requests and sends new BOs only after its own handshake returns OK,
                    // and a failed handshake on one wire does not stop the others.
                    if (await wire.Handshake())
                    {
                        wire.RequestNewBO();
                        wire.SendoutNewBO();
                    }
                }));
            }
            // Blocks the caller until every wire's handshake task has finished.
            Task.WaitAll(tasks.ToArray());
        }
        protected virtual void OnSendoutNewBO()
        {
            List<Task> tasks = new List<Task>();
            // A send task is created only for a destination that has a positive pending count, an
            // existing wire, a completed handshake and no send already in progress.
            foreach (KeyValuePair<Destination, int> item in FlashContext.PendingJobsCount)
            {
                if (item.Value > 0)
                {
                    if (OutputWires.ContainsKey(item.Key))
                    {
                        MELDADEXFlashOutputWire wire = OutputWires[item.Key];
                        if (wire.IsHandshake && !wire.IsSending)
                        {
                            tasks.Add(Task.Run(() =>
                            {
                                wire.SendoutNewBO();
                            }));
                        }
                    }
                }
            }
            // WaitAll is skipped when no wire qualified for a send.
            if (tasks.Count > 0)
                Task.WaitAll(tasks.ToArray());
        }
        protected virtual void OnSendoutNewBO(int destination)
        {
            OutputWires[new Destination(destination)].SendoutNewBO();
        }
        protected virtual void OnRequestNewBO(int destination)
        {
            OutputWires[new Destination(destination)].RequestNewBO();
        }
        protected virtual IRMHHandshakeDataTransferObject BuildOverseaHandshakeDTO(MELDADEXFlashDestinationConfig destinationConfig)
        {
            IRMHHandshakeDataTransferObject handshake = BuildHandshakeDTO();
            handshake.Destination = (int)destinationConfig.Destination;
            handshake.FromServiceUrl = string.Empty;//This flow is outgoing hence there's no need to send servicee url over from server
            handshake.Version = GetProductVersion();
            return handshake;
        }
        #endregion

        private string GetProductVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Falls back to an empty string when the assembly file carries no product version.
            return fvi.ProductVersion ?? string.Empty;
        }

        private void DeleteProcessedPackage()
        {
            // Each wire deletes from its own vault in parallel, and the method returns once all
            // deletions have finished.
            List<Task> tasks = new List<Task>();
            foreach (MELDADEXFlashOutputWire wire in OutputWires)
            {
                tasks.Add(Task.Run(() =>
                {
                    wire.DeleteProcessedPackage();
                }));
            }
            if (tasks.Count > 0)
                Task.WaitAll(tasks.ToArray());
        }
    }
}
