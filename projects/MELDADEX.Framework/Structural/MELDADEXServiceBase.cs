/*
 * Provides a base for hosted background services that also expose service-contract operations on
 * serialized string packages. Initialize stores the argument and copies config, ID and name, and
 * StartAsync and StopAsync run the OnStart and OnStop hooks on the thread pool before the host's
 * own start and stop. ExecuteAsync waits, through ServiceHelper, for the service named ServiceName
 * to reach Running, then runs OnExecuteAsync alongside a fixed delay until the stopping token
 * fires. Incoming strings are deserialized, checked by OnVerifyPackage in the Received path,
 * handled by overridable hooks, and the results are serialized back to strings.
 */
using System;
using System.Linq;
using MELDADEX.Framework.Logger;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.ServiceModel;
using MELDADEX.Framework.Helpers;
using Microsoft.Extensions.Hosting;
using System.Threading;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Arguments;
using System.Collections.Generic;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Base Service implements Windows Service design pattern on a hosted background service.
    /// Please extend this class for your Windows Service, seperate a contract by the contract interface from this class
    /// and then combine IService(Service contract) ,this class together and add [ServiceContract] attibute.
    /// Your DTO must implements IRMHDataTransferObject interface because this produce an idenfitied ID for tracking.
    /// </summary>
    [ServiceContract]
    public abstract class MELDADEXServiceBase<TConfig> : MELDADEXServiceBase<TConfig, MELDADEXServiceInitArgument<TConfig>> where TConfig : MELDADEXServiceConfig
    {
    }
    /// <summary>
    /// Carries the configuration and initialization argument types; the one-parameter variant above
    /// fixes the argument type.
    /// </summary>
    [ServiceContract]
    public abstract class MELDADEXServiceBase<TConfig,TArg> : BackgroundService, IRMHService<TConfig, TArg>
        where TConfig : MELDADEXServiceConfig where TArg:MELDADEXServiceInitArgument<TConfig>  
    {
        #region Properties
        public TConfig Configuration { get; set; }
        public string ServiceName { get; protected set; }
        public Guid ServiceId { get; protected set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Set only by Initialize; Logger and the hooks read it, so it stays null until Initialize
        /// runs.
        /// </summary>
        protected TArg InitArgument { get; private set; }

        protected IRMHLogger Logger { get => InitArgument.Logger; }

        /// <summary>
        /// Minimum length in milliseconds of one ExecuteAsync loop pass, enforced by a Task.Delay
        /// that runs beside OnExecuteAsync.
        /// </summary>
        public virtual int CheckUpdateInterval { get; } = 1000;
        public virtual int CheckUpdateEpsilon { get; } = 20;
        #endregion Properties

        #region Logic
        public void Initialize(TArg argument)
        {
            // InitArgument is stored before OnInitialize runs so that overrides can use Logger;
            // IsInitialized becomes true only after OnInitialize returns without throwing.
            InitArgument = argument;
            OnInitialize(argument);
            IsInitialized = true;
        }

        public override async Task StartAsync(CancellationToken cancellationToken = default)
        {
            Logger?.Info("Start service.");
            // The start hook completes before base.StartAsync, which is what launches
            // ExecuteAsync, so OnStart work is finished before the loop begins.
            await OnStartAsync(cancellationToken);
            await base.StartAsync(cancellationToken);
        }

        public override async Task StopAsync(CancellationToken cancellationToken = default)
        {
            Logger?.Info("Stop service.");
            // The stop hook runs before base.StopAsync cancels the stopping token and waits for
            // ExecuteAsync.
            await OnStopAsync(cancellationToken);
            await base.StopAsync(cancellationToken);
        }

        public async Task<string> Received(string package)
        {
            var result = await OnReceived(package);
            return result.SerializeDTOParam();
        }

        public async Task<List<string>> ReceivedMultiple(List<string> packages)
        {
            List<string> results = new();
            // Packages are handled one after another in list order, so results line up by index
            // with the input; a null list throws.
            foreach (var package in packages)
            {
                results.Add((await OnReceived(package)).SerializeDTOParam());
            }
            return results;
        }

        public async Task<string> VerifyPackage(IRMHDataTransferObject package)
        {
            return await OnVerifyPackage(package);
        }

        public async Task<string> ReceivedFeedback(string package)
        {
            return (await OnReceivedFeedback(package)).SerializeDTOParam();
        }

        public virtual async Task<string> Handshake(string package)
        {
            return (await OnHandshake(package)).SerializeDTOParam();
        }
        #endregion Logic

        #region Protected methods
        protected virtual void OnInitialize(TArg argument)
        {
            // Requires argument.Config to be non-null; its ServiceName is stored as given, since
            // the ! operator performs no check.
            Configuration = argument.Config;
            ServiceId = argument.Config.ComponentID;
            ServiceName = argument.Config.ServiceName!;
        }

        // Main Windows Service Logic, always running until stopped.
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Logger.Info($"Waiting for service update status");
            // Check service already run.
            await Task.Run(() => ServiceHelper.WaitForStatus(ServiceName, ServiceControllerStatus.Running));

            Logger.Info($"Services is Running");

            // Notify callback to system host holder when stop signal is send.
            var callback = new Action(() =>
            {
                Logger.Info("Services is stopping.");
            });

            // The registered callback only logs; the loop below watches the token itself to stop.
            stoppingToken.Register(callback);
            while (!stoppingToken.IsCancellationRequested)
            {
                // Both tasks start together, so a pass lasts the longer of the two: with the 1000
                // ms interval, a 300 ms OnExecuteAsync pass takes about 1000 ms and a 1500 ms one
                // about 1500 ms.
                Task[] tasks = new Task[]
                 {
                    OnExecuteAsync(stoppingToken),
                    Task.Delay(CheckUpdateInterval, stoppingToken),
                 };

                try
                {
                    await Task.WhenAll(tasks);
                }
                catch
                {
                    // Only faulted tasks have a non-null Exception; when stopping cancels the
                    // delay, that task is canceled rather than faulted, so the cancellation is not
                    // reported and the loop simply ends.
                    var exs = tasks.Where(t => t.Exception != null).Select(t => t.Exception!);
                    foreach (var ex in exs)
                    {
                        // Each exception is an AggregateException wrapping the task's errors; the
                        // loop continues with the next pass after handling.
                        OnHandleProcessException(ex);
                    }
                }
            }

            Logger.Info($"Services is Stopped");
        }

        protected virtual void OnHandleProcessException(Exception ex)
        {
            Logger.Error(ex);
        }

        protected virtual Task OnExecuteAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        protected virtual async Task OnStartAsync(CancellationToken cancellationToken = default)
        {
            // OnCancel runs if the start token is canceled; OnStart then runs on the thread pool
            // with the same token.
            cancellationToken.Register(OnCancel);
            await Task.Run(() => OnStart(cancellationToken));
        }

        protected virtual void OnCancel()
        {

        }

        protected virtual void OnStart(CancellationToken cancellationToken=default)
        {
        }

        protected virtual async Task OnStopAsync(CancellationToken cancellationToken=default)
        {
            await Task.Run(() => OnStop(cancellationToken));
        }

        protected virtual void OnStop(CancellationToken cancellationToken=default)
        {
        }

        protected virtual async Task<IRMHServiceResult> OnReceived(string package)
        {
            var dto = package.DeserializeDTOParam();
            var reqCheckResult = await VerifyPackage(dto);

            // Any non-blank verification text rejects the package, with that text as the
            // InternalServerError message; the default verifier returns an empty string, so every
            // package passes.
            if(!string.IsNullOrWhiteSpace(reqCheckResult))
            {
                return ServiceResults.InternalServerError(reqCheckResult);
            }

            return await OnReceived(dto);
        }

        protected virtual Task<IRMHServiceResult> OnReceivedFeedback(string package)
        {
            return OnReceivedFeedback(package.DeserializeDTOParam());
        }

        protected virtual Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            return Task.FromResult<IRMHServiceResult>(ServiceResults.Ok(package));
        }
        protected virtual Task<string> OnVerifyPackage(IRMHDataTransferObject package)
        {
            return Task.FromResult<string>(string.Empty);
        }

        protected virtual Task<IRMHServiceResult> OnReceivedFeedback(IRMHDataTransferObject package)
        {
            return Task.FromResult<IRMHServiceResult>(ServiceResults.Ok(package));
        }
        protected virtual Task<IRMHServiceResult> OnHandshake(string package)
        {
            // Deserializes into MELDADEXHandshakeDataTransferObject instead of the general DTO
            // type used by the other hooks.
            return OnHandshake(package.DeserializeDTOParam<MELDADEXHandshakeDataTransferObject>());
        }

        protected virtual Task<IRMHServiceResult> OnHandshake(IRMHHandshakeDataTransferObject package)
        {
            return Task.FromResult<IRMHServiceResult>(ServiceResults.Ok(package));
        }

        protected virtual IRMHHandshakeDataTransferObject BuildHandshakeDTO()
        {
            // Built from Configuration, ServiceId and ServiceName, so it needs Initialize first;
            // each call gets a fresh PackageId.
            return new MELDADEXHandshakeDataTransferObject()
            {
                FromServiceUrl = Configuration.FullUrl,
                FromServiceID = ServiceId,
                FromServiceName = ServiceName,
                PackageId = Guid.NewGuid(),
            };
            
        }

        #endregion Protected methods

    }

}
