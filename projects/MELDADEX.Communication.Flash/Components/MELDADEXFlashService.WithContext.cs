/*
 * Base class for a flash service that keeps its state in ServiceContext, hands incoming packages
 * to PackageProcessors and runs its periodic work through passive timers. OnInitialize puts the
 * hub proxy into the context's proxy list. It then registers three timers (status sending, service
 * monitoring, first-time handshake retries) and the package processors. Each OnExecuteAsync pass
 * first ticks the timers, then dequeues and processes queued packages until the queue is empty,
 * cancellation is requested or the time budget runs out. Every real state change goes through
 * OnUpdateState, which pushes the status to handshaked proxies and calls OnStateChanged. On cancel
 * the queue is drained, and OnStop reports Stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components
{
    public abstract class MELDADEXFlashService<TConfig, TContext, TArg> :
        RMHRPCServiceBase<TConfig, TArg>,
        IRMHFlashService<TConfig, TArg>
        where TConfig : MELDADEXFlashServiceConfig
        where TContext : MELDADEXFlashServiceContext, new()
        where TArg : MELDADEXFlashServiceInitArgument<TConfig>
    {
        #region Properties
        /// <summary>
        /// Passed to the package processors in RegisterPackageProcessors, so they work on this same
        /// context object; it holds the proxies, the package queue, the state and its description.
        /// </summary>
        protected TContext ServiceContext { get; set; } = new TContext();
        /// <summary>
        /// In this class the collection is only ticked by the Elapsed call at the start of each
        /// OnExecuteAsync pass, so timers are advanced no faster than the service executes.
        /// </summary>
        protected PassiveTimerCollection ExecuteTimer { get; } = new PassiveTimerCollection();
        protected MELDADEXFlashPackageProcessors PackageProcessors { get; } = new MELDADEXFlashPackageProcessors();
        public IRMHFlashHubProxy HubProxy => InitArgument.HubProxy;
        public Destination CurrentDestination => Configuration.CurrentDestination;
        public Guid ServiceID => Configuration.ComponentID;
        protected IRMHFlashContext FlashContext => InitArgument.FlashContext;
        /// <summary>
        /// Created in OnInitialize. FirstTimeHandshake completes it once the hub accepts the
        /// handshake, which ends the retries.
        /// </summary>
        protected PassiveTimer FirstTimeHandshakeTimer { get; private set; }

        #endregion

        public MELDADEXFlashService()
        {
        }

        #region Methods

        #region Public methods
        public void ConfigEndpoints(IEndpointRouteBuilder endpoints)
        {
            OnConfigEndpoints(endpoints);
        }

        /// <summary>
        /// The timer is reset even when it is already registered, so registering it again restarts
        /// its count without adding a duplicate.
        /// </summary>
        public void RegisterTimer(PassiveTimer timer)
        {
            timer.Reset();

            if (!ExecuteTimer.Contains(timer))
            {
                ExecuteTimer.Add(timer);
            }
        }

        /// <summary>
        /// Unknown timers are ignored.
        /// </summary>
        public void UnRegisterTimer(PassiveTimer timer)
        {
            if (ExecuteTimer.Contains(timer))
            {
                ExecuteTimer.Remove(timer);
            }
        }

        public void UpdateState(MELDADEXFlashServiceState newState)
        {
            UpdateState(newState, string.Empty);
        }

        /// <summary>
        /// The description is stored even when the state is unchanged; see OnUpdateState.
        /// </summary>
        public void UpdateState(MELDADEXFlashServiceState newState, string description)
        {
            OnUpdateState(newState, description);
        }
        #endregion


        #region Protected methods
        /// <summary>
        /// The steps below read HubProxy, Configuration and FlashContext, so they come after the
        /// base call.
        /// </summary>
        protected override void OnInitialize(TArg argument)
        {
            base.OnInitialize(argument);

            if (HubProxy != null)
            {
                // Keyed by the hub's ToServiceID, so OnSendServiceStatus reaches the hub once it
                // is handshaked. The hub proxy must also implement IRMHFlashServiceProxy, or this
                // cast throws.
                ServiceContext.Proxies.Add(HubProxy.ToServiceID, (IRMHFlashServiceProxy)HubProxy);
            }

            RegisterTimer(new PassiveTimer(Configuration.RuntimeConfig.UpdateStatusInterval, OnSendServiceStatus));
            RegisterTimer(new PassiveTimer(Configuration.RuntimeConfig.ServiceMonitorInterval, OnServiceMonitor));

            // Interval and retry count come from the runtime config. FirstTimeHandshake is the
            // tick action and OnFirstTimeHandshakeFailed the second callback.
            FirstTimeHandshakeTimer = new PassiveTimer(Configuration.RuntimeConfig.RetryFirstTimeHandshakeInterval,
                                                       Configuration.RuntimeConfig.RetryFirstTimeHandshakeCount,
                                                       FirstTimeHandshake, OnFirstTimeHandshakeFailed);

            RegisterTimer(FirstTimeHandshakeTimer);

            // Last, because the init argument hands the processors the context and FlashContext
            // set up above.
            RegisterPackageProcessors();
        }

        /// <summary>
        /// Registers eight processors. An override that calls base can add more with
        /// RegisterProcessor. One that does not must call Initialize itself first.
        /// </summary>
        protected virtual void RegisterPackageProcessors()
        {
            PackageProcessors.Initialize(new MELDADEXFlashPackageProcessorInitArgument
            {
                Service = this,
                Logger = Logger,
                ServiceContext = ServiceContext,
                FlashContext = FlashContext
            });

            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageDefaultProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageConfigUpdatedProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageUpdateStatusProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageNotifyNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageRequestNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageReceiveNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageFeedbackBoStatusProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashPackageFeedbackBoGroupStatusProcessor());
        }

        protected virtual void OnConfigEndpoints(IEndpointRouteBuilder endpoints)
        {
        }

        /// <summary>
        /// Only a real change logs, sends the status and calls OnStateChanged. Example: Ready to
        /// Ready with a new description just stores the text, which goes out with the next timed
        /// status send. Starting, Stopped and Ready also write an event entry.
        /// </summary>
        protected virtual void OnUpdateState(MELDADEXFlashServiceState newState, string description)
        {
            ServiceContext.StateDescription = description;

            if (ServiceContext.State != newState)
            {
                ServiceContext.State = newState;

                Logger.Info($"State updated: {newState}: {description}");

                if (newState == MELDADEXFlashServiceState.Starting ||
                    newState == MELDADEXFlashServiceState.Stopped ||
                    newState == MELDADEXFlashServiceState.Ready)
                {
                    Logger.Event((string)CurrentDestination, (string)CurrentDestination, $"{ServiceName} is {newState}");
                }

                OnSendServiceStatus();
                OnStateChanged();
            }
        }

        protected override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            return PackageProcessors.Received(package);
        }

        /// <summary>
        /// The loop checks its budget before each package. If CheckUpdateInterval were 1000 and
        /// CheckUpdateEpsilon 50, no new package starts after about 950 ms, though one slow package
        /// can still run past that.
        /// </summary>
        protected override async Task OnExecuteAsync(CancellationToken stoppingToken)
        {
            ExecuteTimer.Elapsed();

            var sw = Stopwatch.StartNew();

            try
            {
                while (!stoppingToken.IsCancellationRequested &&
                        sw.ElapsedMilliseconds < CheckUpdateInterval - CheckUpdateEpsilon)
                {
                    // False means the queue was empty, which ends the pass early.
                    if (!OnProcessPackage())
                        break;
                }
            }
            catch (Exception ex)
            {
                sw.Stop();

                throw ex;
            }
            finally
            {
                sw.Stop();
            }

            // Reached only when no exception left the loop.
            await base.OnExecuteAsync(stoppingToken);
        }

        /// <summary>
        /// One status object is built and sent to every handshaked proxy; proxies not yet
        /// handshaked get nothing. Runs from its timer and on every real state change.
        /// </summary>
        protected virtual void OnSendServiceStatus()
        {
            var status = new RMHDTOUpdateStatusPackage(this)
            {
                ToDestination = CurrentDestination,
                State = ServiceContext.State,
                Description = ServiceContext.StateDescription
            };

            foreach (var proxy in ServiceContext.Proxies.Values)
            {
                if (proxy.IsHandshaked)
                {
                    proxy.SendServiceStatus(status);
                }
            }
        }

        /// <summary>
        /// Example: with ServiceSeenTimeout 30, a related service last seen 30 or more seconds ago
        /// is restarted. A LastSeenTime of DateTime.MinValue (never seen) or a missing status entry
        /// is skipped. A service that stays stale is restarted again on every monitor tick.
        /// </summary>
        protected virtual void OnServiceMonitor()
        {
            var lastSeenTimeToCheckLimit = DateTime.Now.AddSeconds(-Configuration.RuntimeConfig.ServiceSeenTimeout);

            foreach (var service in FlashContext.RelatedServices)
            {
                if (FlashContext.SubServiceStatuses.ContainsKey(service.ComponentID))
                {
                    var svStatus = FlashContext.SubServiceStatuses[service.ComponentID];

                    if (svStatus.LastSeenTime > DateTime.MinValue && svStatus.LastSeenTime <= lastSeenTimeToCheckLimit)
                    {
                        Logger.Warn($"Lost connection with {svStatus.ServiceName} " +
                                    $"(Last seen: {svStatus.LastSeenTime} - State: {svStatus.ServiceState}). Try to restart {svStatus.ServiceName}.");

                        ServiceHelper.RestartService(svStatus.ServiceName);
                    }
                }
            }
        }

        /// <summary>
        /// Dequeues at most one package. The false result for an empty queue stops both the
        /// OnExecuteAsync loop and the OnCancel drain.
        /// </summary>
        protected virtual bool OnProcessPackage()
        {
            if (!ServiceContext.PackageQueue.TryDequeue(out var dto))
            {
                return false;
            }

            OnProcessPackage(dto);

            return true;
        }

        protected virtual void OnProcessPackage(IRMHDataTransferObject dto)
        {
            PackageProcessors.ProcessPackage(dto);
        }

        protected virtual void OnStateChanged()
        {
        }

        /// <summary>
        /// If the state is already Stopped, UpdateState sends nothing, so the explicit send makes
        /// sure one Stopped status goes out.
        /// </summary>
        protected override void OnStop(CancellationToken cancellationToken = default)
        {
            UpdateState(MELDADEXFlashServiceState.Stopped);
            OnSendServiceStatus();

            base.OnStop(cancellationToken);
        }

        /// <summary>
        /// Each loop round processes one package, reports StopPending, logs and sleeps
        /// CheckUpdateInterval. Three queued packages therefore delay the stop by about three
        /// intervals. Only the first round changes the state, but every round sends the status.
        /// </summary>
        protected override void OnCancel()
        {
            Logger.Info($"Stopping. There are  {ServiceContext.PackageQueue.Count} packages need to be processed.");

            while (ServiceContext.PackageQueue.Count > 0 && OnProcessPackage())
            {
                UpdateState(MELDADEXFlashServiceState.StopPending);
                OnSendServiceStatus();
                Logger.Info($"Stop pending, still have {ServiceContext.PackageQueue.Count} packages need to be processed");
                AsyncHelper.DelaySync(CheckUpdateInterval);
            }

            base.OnCancel();
        }

        /// <summary>
        /// Runs on each retry tick. Setting PendingForHandshake logs and sends only on the first
        /// attempt. On success the timer is completed so no further attempts run, and the state
        /// becomes Ready.
        /// </summary>
        protected virtual void FirstTimeHandshake()
        {
            UpdateState(MELDADEXFlashServiceState.PendingForHandshake, "Waiting for first time handshake");

            if (ServiceResults.IsOk(HubProxy.Handshake(BuildHandshakeDTO())))
            {
                FirstTimeHandshakeTimer.Complete();
                UpdateState(MELDADEXFlashServiceState.Ready, "Handshake successfull, ready for use.");
            }
        }

        /// <summary>
        /// Stops the service once the timer's ElapsedTime exceeds its ElapsedCount. The task
        /// returned by StopAsync is not awaited.
        /// </summary>
        protected virtual void OnFirstTimeHandshakeFailed()
        {
            if (FirstTimeHandshakeTimer.ElapsedTime > FirstTimeHandshakeTimer.ElapsedCount)
            {
                StopAsync(default);
            }
        }

        /// <summary>
        /// Both FromDestination and Destination carry the service's own destination as an int. Each
        /// attempt gets a fresh PackageId.
        /// </summary>
        protected override IRMHHandshakeDataTransferObject BuildHandshakeDTO()
        {
            return new MELDADEXHandshakeDataTransferObject
            {
                FromServiceID = ServiceID,
                FromServiceName = ServiceName,
                FromServiceUrl = Configuration.FullUrl,
                FromDestination = (int)CurrentDestination,
                Destination = (int)CurrentDestination,
                PackageId = Guid.NewGuid()
            };
        }
        #endregion

        #endregion
    }
}
