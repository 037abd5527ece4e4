/*
 * Acts as a central routing service. It builds proxies from its configuration for input gateways,
 * output gateways, BO processors and one custom service, then forwards data transfer objects to
 * other destinations through the output gateways mapped to each destination. OnInitialize must run
 * before any routing method, because it creates the dictionaries and the destination-to-gateway
 * mapper those methods read. A handshake from the local destination marks the matching proxy. A
 * handshake from another destination is accepted only once the hub is Ready; it may rewrite and
 * save that destination's gateway address, and it leads to a request for one new BO.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components
{
    public abstract class MELDADEXFlashHub : MELDADEXFlashService<MELDADEXFlashHubConfig, MELDADEXFlashHubContext, MELDADEXFlashHubInitArgument>, IRMHFlashHub
    {
        /// <summary>
        /// The public entry only delegates to the virtual hook, so subclasses can replace group
        /// handling while callers keep the same entry point.
        /// </summary>
        public void ProcessBoGroup(RMHDTOReceiveNewBOPackage package, IEnumerable<IRMHFlashVault> vaults)
        {
            OnProcessBoGroup(package, vaults);
        }

        protected virtual void OnProcessBoGroup(RMHDTOReceiveNewBOPackage package, IEnumerable<IRMHFlashVault> vaults)
        {
            // A group that is null or has an empty Guid is dropped, and no vault is notified.
            if (package.Group == null || package.Group.Id == Guid.Empty) return;

            // Every vault receives the same group with the package's source and target
            // destinations.
            foreach (var vault in vaults)
            {
                vault.GroupPackageReceived(package.Group, package.FromDestination, package.ToDestination);
            }
        }

        /// <summary>
        /// Keyed by each config entry's ComponentID, so a ComponentID repeated within one config
        /// list makes Dictionary.Add throw during OnInitialize.
        /// </summary>
        public Dictionary<Guid, IRMHFlashInputGatewayProxy> InputGateways { get; private set; }
        public Dictionary<Guid, IRMHFlashOutputGatewayProxy> OutputGateways { get; private set; }
        public Dictionary<Guid, IRMHFlashBOProcessorProxy> BOProcessors { get; private set; }
        public IRMHFlashCustomServiceProxy CustomService { get; private set; }
        /// <summary>
        /// In this class the list is only read. While it is empty, IsAllowedDestination lets
        /// packages from every destination through.
        /// </summary>
        public List<int> ActivedDestinations { get; private set; } = new List<int>();

        private IRMHFlashConfigManager configManager;

        /// <summary>
        /// Resolved from the ServiceProvider on first access and cached in configManager for later
        /// calls.
        /// </summary>
        public IRMHFlashConfigManager ConfigManager
        {
            get
            {
                if (configManager == null)
                    configManager = ServiceProvider.Instance.GetService<IRMHFlashConfigManager>();
                return configManager;
            }
        }

        public override int CheckUpdateInterval => 1000;
        public override int CheckUpdateEpsilon => 20;

        /// <summary>
        /// Maps each Destination to the component IDs of the output gateways that list it. One
        /// destination may map to several gateways, and one gateway may serve several destinations.
        /// </summary>
        protected DictionaryList<Destination, Guid> OutputGatewaysMapper { get; set; }
        /// <summary>
        /// Read once in OnInitialize to build the timer, so a subclass must give its value before
        /// initialization.
        /// </summary>
        protected virtual TimeSpan CheckActiveDestinationInterval { get; set; } = TimeSpan.FromHours(1);
        protected PassiveTimer CheckActiveDestinationTimer { get; private set; }

        public IRMHFlashBOProcessorProxy GetBoProcessor(Destination destination)
        {
            return OnGetBoProcessor(destination);
        }

        public IEnumerable<IRMHFlashOutputGatewayProxy> GetOutputGateways(Destination destination)
        {
            return OnGetOutputGateways(destination);
        }

        public void RequestNewBO(Destination destination, int totalRequest)
        {
            OnRequestNewBO(destination, totalRequest);
        }

        /// <summary>
        /// Serializes the typed package into a transfer object, then takes the same route as the
        /// overload below.
        /// </summary>
        public Task<IRMHServiceResult> ForwardDto(MELDADEXFlashDTOPackageBase package)
        {
            return this.ForwardDto(package.SerializePackage());
        }

        public Task<IRMHServiceResult> ForwardDto(IRMHDataTransferObject package)
        {
            return OnForwardDto(package);
        }

        /// <summary>
        /// Order matters: the base initializes first, then the proxy registry is cleared so that a
        /// repeated initialization does not add proxies on top of the earlier ones.
        /// </summary>
        protected override void OnInitialize(MELDADEXFlashHubInitArgument argument)
        {
            base.OnInitialize(argument);
            this.FlashContext.CacheManager.GetEventCache();
            this.ServiceContext.Proxies.Clear();

            InputGateways = new Dictionary<Guid, IRMHFlashInputGatewayProxy>();
            // One handshake DTO is built here and shared by every proxy created below.
            var handshakeDTO = this.BuildHandshakeDTO();

            foreach (var inputGatewayConfig in argument.Config.InputGateways)
            {
                var inputGatewayProxy = new MELDADEXFlashInputGatewayProxy();
                inputGatewayProxy.Initialize(new MELDADEXFlashGatewayProxyInitArgument()
                {
                    ToServiceConfig = inputGatewayConfig,
                    ToServiceName = inputGatewayConfig.ServiceName,
                    Logger = Logger,
                    HandshakeDTO = handshakeDTO,
                    FromServiceID = this.ServiceID,
                    FromServiceName = this.ServiceName,
                    FromDestination = this.CurrentDestination,
                });
                InputGateways.Add(inputGatewayConfig.ComponentID, inputGatewayProxy);
                this.ServiceContext.Proxies.Add(inputGatewayConfig.ComponentID, inputGatewayProxy);
            }

            OutputGateways = new Dictionary<Guid, IRMHFlashOutputGatewayProxy>();
            OutputGatewaysMapper = new DictionaryList<Destination, Guid>();
            // Each destination listed by an output gateway config adds that gateway's ComponentID
            // to the mapper, even before the gateway's proxy exists.
            foreach (var outputGatewayConfig in argument.Config.OutputGateways)
            {
                foreach (var destinationConfig in outputGatewayConfig.Destinations)
                {
                    OutputGatewaysMapper.Add(destinationConfig.Destination, outputGatewayConfig.ComponentID);
                }

                var outputGatewayProxy = new MELDADEXFlashOutputGatewayProxy();
                outputGatewayProxy.Initialize(new MELDADEXFlashGatewayProxyInitArgument()
                {
                    ToServiceConfig = outputGatewayConfig,
                    ToServiceName = outputGatewayConfig.ServiceName,
                    Logger = Logger,
                    HandshakeDTO = handshakeDTO,
                    FromServiceID = this.ServiceID,
                    FromServiceName = this.ServiceName,
                    FromDestination = this.CurrentDestination,
                });
                OutputGateways.Add(outputGatewayConfig.ComponentID, outputGatewayProxy);
                this.ServiceContext.Proxies.Add(outputGatewayConfig.ComponentID, outputGatewayProxy);
            }

            BOProcessors = new Dictionary<Guid, IRMHFlashBOProcessorProxy>();
            foreach (var boProcessorConfigure in argument.Config.BoProcessors)
            {
                var boProcessorProxy = new MELDADEXFlashBOProcessorProxy();
                boProcessorProxy.Initialize(new MELDADEXFlashBOProcessorProxyInitArgument()
                {
                    ToServiceConfig = boProcessorConfigure,
                    ToServiceName = boProcessorConfigure.ServiceName,
                    Logger = Logger,
                    HandshakeDTO = handshakeDTO,
                    FromServiceID = this.ServiceID,
                    FromServiceName = this.ServiceName,
                    FromDestination = this.CurrentDestination,
                });
                BOProcessors.Add(boProcessorConfigure.ComponentID, boProcessorProxy);
                this.ServiceContext.Proxies.Add(boProcessorConfigure.ComponentID, boProcessorProxy);
            }

            // The config must supply a CustomService, because its ServiceName and ComponentID are
            // read here without a null check.
            var customServiceProxy = new MELDADEXFlashCustomServiceProxy();
            customServiceProxy.Initialize(new MELDADEXFlashCustomServiceProxyInitArgument()
            {
                ToServiceConfig = argument.Config.CustomService,
                ToServiceName = argument.Config.CustomService.ServiceName,
                Logger = Logger,
                HandshakeDTO = handshakeDTO,
                FromServiceID = this.ServiceID,
                FromServiceName = this.ServiceName,
                FromDestination = this.CurrentDestination,
            });
            CustomService = customServiceProxy;
            this.ServiceContext.Proxies.Add(argument.Config.CustomService.ComponentID, customServiceProxy);

            // Registered so that CheckActiveDestination runs every CheckActiveDestinationInterval,
            // which defaults to one hour.
            CheckActiveDestinationTimer = new PassiveTimer(CheckActiveDestinationInterval, CheckActiveDestination);
            RegisterTimer(CheckActiveDestinationTimer);
            // OnStateChanged runs CheckActiveDestination once the state later reaches Ready.
            this.UpdateState(MELDADEXFlashServiceState.WaitingForSubServices, "Waiting for all sub services ready.");

            // The hub drops the base first-time handshake timer, and OnFirstTimeHandshakeFailed is
            // also left empty.
            this.UnRegisterTimer(this.FirstTimeHandshakeTimer);
        }

        protected override void RegisterPackageProcessors()
        {
            base.RegisterPackageProcessors();

            // Hub-specific processors are registered after the base ones.
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubConfigUpdatedProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubFeedbackBoStatusProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubFeedbackBoGroupStatusProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubNotifyNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubReceiveNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubRequestNewBoProcessor());
            PackageProcessors.RegisterProcessor(new MELDADEXFlashHubUpdateStatusProcessor());
        }

        /// <summary>
        /// Example with ActivedDestinations = [3, 5] and the current destination 1: packages from 1
        /// or 5 pass, and a package from 4 is rejected. With an empty list, every source passes.
        /// </summary>
        protected virtual bool IsAllowedDestination(int fromDestination)
        {
            return this.ActivedDestinations.Count == 0
                || fromDestination == (int)this.CurrentDestination
                || this.ActivedDestinations.Contains(fromDestination);
        }

        /// <summary>
        /// A non-null message rejects the package. Base verification runs only for allowed sources.
        /// </summary>
        protected override Task<string> OnVerifyPackage(IRMHDataTransferObject package)
        {
            if (!IsAllowedDestination(package.FromDestination))
                return Task.FromResult($"Package from destionation {package.FromDestination} is not allowed.");

            return base.OnVerifyPackage(package);
        }

        protected virtual async Task<IRMHServiceResult> OnForwardDto(IRMHDataTransferObject package)
        {
            // A package addressed to the current destination is not sent anywhere and returns Ok.
            // Any other package goes to every gateway mapped to its destination, or returns an
            // error when none is mapped.
            if (package.Destination != (int)this.CurrentDestination)
            {
                var outputGateways = OnGetOutputGateways(new Destination(package.Destination));
                if (!outputGateways.Any()) return ServiceResults.InternalServerError(package, $"Cannot find the destination {package.Destination}");
                foreach (var outputGateway in outputGateways)
                {
                    // Sends are awaited one at a time. Their results are not checked, and an
                    // exception stops the remaining sends.
                    await outputGateway.Send(package);
                }
            }
            return ServiceResults.Ok();
        }

        protected virtual IEnumerable<IRMHFlashOutputGatewayProxy> OnGetOutputGateways(Destination destination)
        {
            // This is a deferred iterator, so the checks run on each enumeration; callers that
            // call Any() and then foreach look the gateways up twice. Mapped IDs that have no
            // proxy are skipped.
            if (!OutputGatewaysMapper.ContainsKey(destination)) yield break;
            foreach (var componentId in OutputGatewaysMapper[destination])
            {
                if (OutputGateways.ContainsKey(componentId))
                    yield return OutputGateways[componentId];
            }
        }

        /// <summary>
        /// Returns the first processor in dictionary enumeration order for the current destination,
        /// and null for any other destination. If no processor is configured, First throws
        /// InvalidOperationException.
        /// </summary>
        protected virtual IRMHFlashBOProcessorProxy OnGetBoProcessor(Destination destination)
        {
            if (destination == (int)this.CurrentDestination)
                return BOProcessors.Values.First();

            return null;
        }

        protected virtual void OnRequestNewBO(Destination destination, int totalRequest)
        {
            // With no gateway mapped to the destination, the request is silently skipped.
            var outputGateways = OnGetOutputGateways(destination);
            if (!outputGateways.Any()) return;

            var requestPackage = new RMHDTORequestNewBOPackage()
            {
                ToDestination = destination,
                FromDestination = this.CurrentDestination,
                PackageId = Guid.NewGuid(),
                PackageType = MELDADEXFlashDTOPackageType.RequestNewBO,
                FromService = this.Configuration.ComponentID,                
            }.SerializePackage();
            // The requested count travels in the serialized package's Multiple field, set after
            // serialization.
            requestPackage.Multiple = totalRequest;

            foreach (var outputGateway in outputGateways)
            {
                // Sends are started without being awaited, so the method returns before they
                // complete and their failures are not observed here.
                outputGateway.Send(requestPackage);
            }
        }

        /// <summary>
        /// Empty by default. It is called by the timer and each time the state becomes Ready, and
        /// subclasses override it to maintain ActivedDestinations.
        /// </summary>
        protected virtual void CheckActiveDestination()
        {

        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();

            if (this.ServiceContext.State == MELDADEXFlashServiceState.Ready)
                CheckActiveDestination();
        }

        protected override async Task<IRMHServiceResult> OnHandshake(IRMHHandshakeDataTransferObject package)
        {
            // A handshake from another destination skips the base handshake entirely and goes
            // through the oversea path.
            if (package.FromDestination != (int)this.CurrentDestination)
            {
                return await OnOverseaHandshake(package);
            }

            var re = await base.OnHandshake(package);

            // The proxy whose ID matches FromServiceID is marked as handshaken, checked in this
            // order. For an unknown ID nothing is marked, but the base result is still returned.
            if (InputGateways.ContainsKey(package.FromServiceID)) InputGateways[package.FromServiceID].Handshake();
            else if (OutputGateways.ContainsKey(package.FromServiceID)) OutputGateways[package.FromServiceID].Handshake();
            else if (BOProcessors.ContainsKey(package.FromServiceID)) BOProcessors[package.FromServiceID].Handshake();
            else if (CustomService.ToServiceID == package.FromServiceID) CustomService.Handshake();
            return re;
        }

        protected virtual async Task<IRMHServiceResult> OnOverseaHandshake(IRMHHandshakeDataTransferObject package)
        {
            // An oversea handshake is refused until this hub itself is Ready.
            if (ServiceContext.State != MELDADEXFlashServiceState.Ready)
                return ServiceResults.InternalServerError($"{ServiceName} is not ready.");

            var fromDestination = new Destination(package.FromDestination);
            if (!string.IsNullOrWhiteSpace(package.FromServiceUrl))
            {
                Logger.Info($"Oversea Handshake from {package.FromDestination}: {package.FromServiceUrl}");
                // Config is saved, the gateway proxy is updated and one BO is requested only when
                // the manager reports a change. An unchanged URL therefore requests nothing. If no
                // gateway is mapped to the source destination, FirstOrDefault yields null and the
                // UpdateServiceConfig call throws NullReferenceException.
                if (ConfigManager.UpdateOutputDestination(this.Configuration, fromDestination, package.FromServiceUrl))
                {
                    ConfigManager.Save(this.Configuration);

                    // The gateway config chosen is the first one whose Destinations contain the
                    // source destination, and it is applied to the first proxy mapped to that
                    // destination.
                    var gatewayconfig = this.Configuration.OutputGateways.FirstOrDefault(o => o.Destinations.ContainsKey(fromDestination));
                    await OnGetOutputGateways(fromDestination).FirstOrDefault().UpdateServiceConfig(gatewayconfig);

                    OnRequestNewBO(fromDestination, 1);
                }
            }
            else
            {
                // Without a URL, one BO is requested from the source destination through the
                // existing mapping.
                OnRequestNewBO(fromDestination, 1);
            }

            return ServiceResults.Ok(package);
        }

        /// <summary>
        /// Left empty, so a failed first-time handshake has no effect on the hub.
        /// </summary>
        protected override void OnFirstTimeHandshakeFailed()
        {
        }
    }
}
