/*
 * Hosts one kind of flash service per process: ServiceType chooses which of the five generic types
 * is created, initialized and registered, and the same choice later selects the gRPC service that
 * is mapped and the typed logger that is returned. ConfigureFlashServices must run before
 * Configure, because Configure's endpoints call CurrentService, which is set in that method's
 * switch. The gateways, processors and custom service receive the same FlashContext, initialized
 * at most once here, plus a hub proxy looked up by the hub's component ID. The web pipeline reads
 * each request body into a buffer before the endpoints handle it.
 */
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Transport.Sockets;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.DependencyInjection;
using ProtoBuf.Grpc.Server;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Controllers
{
    /// <summary>
    /// Each type parameter must implement both its flash role interface and IHostedService, because
    /// the one instance created for the chosen role is registered as a hosted service and started
    /// by the host.
    /// </summary>
    public abstract class MELDADEXFlashController<THub, TInput, TOutput, TProcessor, TCustomService> :
        MELDADEXFlashController,
        IRMHFlashController<THub, TInput, TOutput, TProcessor, TCustomService>
        where THub : class, IRMHFlashHub, IHostedService
        where TInput : class, IRMHFlashInputGateway, IHostedService
        where TOutput : class, IRMHFlashOutputGateway, IHostedService
        where TProcessor : class, IRMHFlashBOProcessor, IHostedService
        where TCustomService : class, IRMHFlashCustomService, IHostedService
    {



        /// <summary>
        /// Holds the single instance created by ConfigureFlashServices. It stays unset when the
        /// selected branch finds no config or ServiceType matches no case.
        /// </summary>
        public IRMHFlashService CurrentService { get; protected set; }

        /// <summary>
        /// Runs while the generic host is being built. The host lifetime and HttpContextAccessor
        /// are registered first, then the shared context is prepared, and then only the service for
        /// ServiceType is created.
        /// </summary>
        public override void ConfigureFlashServices(HostBuilderContext hostContext, IServiceCollection services)
        {
            services.AddSingleton<IHostLifetime, MELDADEXFlashHostLifeTime>();

            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();

            MELDADEXFlashHubConfig config = ConfigManager.HubConfig;
            // The as-cast yields null if the proxy stored under the hub's component ID is not a
            // hub proxy, and that null is then passed on as HubProxy.
            IRMHFlashHubProxy cHubProxy = ProxyManager.Get(config.ComponentID) as IRMHFlashHubProxy;

            // The guard keeps an already initialized shared context from being initialized again,
            // so each component created below gets the same context instance.
            if (!FlashContext.IsInitialized)
            {
                FlashContext.Initialize(new MELDADEXFlashContextInitArgument
                {
                    HubConfig = config,
                    Logger = Logger,
                    VaultManager = VaultManager,
                    CacheManager = MemoryCacheManager
                });
            }

            switch (ServiceType)
            {
                case MELDADEXFlashServiceType.Hub:
                    
                        // Activator.CreateInstance needs a public parameterless constructor on
                        // THub and throws at startup if there is none.
                        THub hub = Activator.CreateInstance<THub>();
                        CurrentService = hub;
                        // Initialize is called through the interface for the hub's own argument
                        // type. The hub receives only its config, the logger and the context, with
                        // no hub proxy.
                        IRMHInitializableComponent<MELDADEXFlashHubInitArgument>
                            cHubComponent = hub;
                        cHubComponent.Initialize(new MELDADEXFlashHubInitArgument
                        {
                            Config = config,
                            Logger = Logger,
                            FlashContext = FlashContext
                        });
                        // The instance is registered both as IHostedService, so the host starts
                        // and stops it, and under its concrete type, so both resolve to this one
                        // already initialized object.
                        services.AddSingleton<IHostedService>(hub);
                        services.AddSingleton<THub>(hub);
                    break;
                case MELDADEXFlashServiceType.InputGateway:
                    // Any() handles an empty list, but FirstOrDefault by ServiceId still returns
                    // null when no gateway has this ID, and that null config is passed to
                    // Initialize.
                    if (config.InputGateways.Any())
                    {
                        MELDADEXFlashInputGatewayConfig inputGatewayConfig =
                            config.InputGateways.FirstOrDefault(x =>
                                x.ComponentID == ServiceId);
                        TInput inputGateway = Activator.CreateInstance<TInput>();
                        CurrentService = inputGateway;
                        IRMHInitializableComponent<MELDADEXFlashInputGatewayInitArgument>
                            cInputComponent = inputGateway;
                        cInputComponent.Initialize(new MELDADEXFlashInputGatewayInitArgument
                        {
                            Config = inputGatewayConfig,
                            Logger = Logger,
                            HubProxy = cHubProxy,
                            HubConfig = config,
                            FlashContext = FlashContext
                        });
                        services.AddSingleton<IHostedService>(inputGateway);

                        services.AddSingleton<TInput>(inputGateway);
                    }

                    break;
                case MELDADEXFlashServiceType.OutputGateway:
                    if (config.OutputGateways.Any())
                    {
                        MELDADEXFlashOutputGatewayConfig outputGatewayConfig =
                            config.OutputGateways.FirstOrDefault(x =>
                                x.ComponentID == ServiceId);
                        // This takes the first configured input gateway, not one chosen by
                        // ServiceId. With gateways A and B listed, the output gateway is given A's
                        // FullUrl. The Any() check covers only OutputGateways, so an empty
                        // InputGateways list leaves this null and reading FullUrl throws.
                        MELDADEXFlashInputGatewayConfig inputGatewayConfig =
                            config.InputGateways.FirstOrDefault();
                        TOutput outputGateway = Activator.CreateInstance<TOutput>();
                        CurrentService = outputGateway;
                        IRMHInitializableComponent<MELDADEXFlashOutputGatewayInitArgument>
                            cOutputComponent = outputGateway;
                        cOutputComponent.Initialize(new MELDADEXFlashOutputGatewayInitArgument
                        {
                            Config = outputGatewayConfig,
                            Logger = Logger,
                            HubProxy = cHubProxy,
                            InputGatewayUrl = inputGatewayConfig.FullUrl,
                            HubConfig = config,
                            FlashContext = FlashContext
                        });
                        services.AddSingleton<IHostedService>(outputGateway);
                        services.AddSingleton<TOutput>(outputGateway);
                    }

                    break;
                case MELDADEXFlashServiceType.BoProcessor:
                    if (config.BoProcessors.Any())
                    {
                        // The processor's config is chosen by matching ServiceId; if nothing
                        // matches, a null config reaches Initialize.
                        MELDADEXFlashBOProcessorConfig boProcessorConfig =
                            config.BoProcessors.FirstOrDefault(x =>
                                x.ComponentID == ServiceId);
                        TProcessor boProcessor = Activator.CreateInstance<TProcessor>();
                        CurrentService = boProcessor;
                        IRMHInitializableComponent<MELDADEXFlashBOProcessorInitArgument>
                            cBoProcessorComponent = boProcessor;
                        cBoProcessorComponent.Initialize(new MELDADEXFlashBOProcessorInitArgument
                        {
                            Config = boProcessorConfig,
                            Logger = Logger,
                            HubProxy = cHubProxy,
                            HubConfig = config,
                            FlashContext = FlashContext
                        });
                        services.AddSingleton<IHostedService>(boProcessor);
                        services.AddSingleton<TProcessor>(boProcessor);
                    }
                    break;
                case MELDADEXFlashServiceType.CustomService:
                    // There is a single custom service config, so no ServiceId lookup is done.
                    // When it is null, nothing is created or registered.
                    if (config.CustomService != null)
                    {
                        TCustomService customService = Activator.CreateInstance<TCustomService>();
                        CurrentService = customService;
                        IRMHInitializableComponent<MELDADEXFlashCustomServiceInitArgument>
                            cCustomComponent = customService;
                        cCustomComponent.Initialize(new MELDADEXFlashCustomServiceInitArgument
                        {
                            Config = config.CustomService,
                            Logger = Logger,
                            HubProxy = cHubProxy,
                            HubConfig = config,
                            FlashContext = FlashContext
                        });
                        services.AddSingleton<IHostedService>(customService);
                        services.AddSingleton<TCustomService>(customService);
                    }





                    break;
            }            
        }

        /// <summary>
        /// Sets up the web host's own container: code-first protobuf-net gRPC with detailed errors,
        /// and message limits of 50 × 1024 × 1024 = 52,428,800 bytes in each direction.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCodeFirstGrpc(options =>
            {
                options.EnableDetailedErrors = true;
                options.MaxReceiveMessageSize = 50 * 1024 * 1024; // 50 MB
                options.MaxSendMessageSize = 50 * 1024 * 1024; // 50 MB
            });
            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Only X-Forwarded-For and X-Forwarded-Proto are applied, so the client address
                // and scheme come from a proxy while the Host header is left as received.
                options.ForwardedHeaders =
                    ForwardedHeaders.XForwardedFor |
                    ForwardedHeaders.XForwardedProto;
            });
            // Registered here as well because this web host container is separate from the one
            // filled in ConfigureFlashServices.
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        /// <summary>
        /// Chooses the typed pipeline so that the mapped gRPC service matches the kind created in
        /// ConfigureFlashServices. An unmatched ServiceType configures no pipeline.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            switch (ServiceType)
            {
                case MELDADEXFlashServiceType.Hub:
                    Configure<THub>(app, env);
                    break;
                case MELDADEXFlashServiceType.InputGateway:
                    Configure<TInput>(app, env);
                    break;
                case MELDADEXFlashServiceType.OutputGateway:
                    Configure<TOutput>(app, env);
                    break;
                case MELDADEXFlashServiceType.BoProcessor:
                    Configure<TProcessor>(app, env);
                    break;
                case MELDADEXFlashServiceType.CustomService:
                    Configure<TCustomService>(app, env);
                    break;
            }
        }
        /// <summary>
        /// Order matters: forwarded headers are applied before the body-reading middleware, so any
        /// connection details it logs already reflect them, and endpoints are added last after
        /// routing.
        /// </summary>
        protected virtual void Configure<TRPCService>(IApplicationBuilder app, IWebHostEnvironment env)
            where TRPCService : class, IRMHFlashService
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            app.UseRouting();
            app.UseForwardedHeaders();
            app.Use(async (context, next) =>
            {
                try
                {
                    // EnableBuffering makes the body seekable, so it can be read here and then
                    // read again by the endpoint.
                    context.Request.EnableBuffering();
                    // leaveOpen keeps the request stream usable after the reader is disposed, and
                    // the text it reads is discarded.
                    using var reader = new StreamReader(context.Request.Body,
                        encoding: System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: false,
                        bufferSize: 1024, leaveOpen: true);
                    await reader.ReadToEndAsync();
                    // Rewinding to position 0 lets the gRPC handler read the body from its start.
                    // Without this step the handler would find the stream already at its end.
                    context.Request.Body.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception e)
                {
                    // Failures are logged only when a logger exists and is initialized. The
                    // request always continues to next(), whether or not reading failed.
                    if (Logger?.IsInitialized == true)
                    {
                        Logger.Error($"Connection error from {HttpContextHelper.GetSourceUrl(context)}{context.Request.Path}");
                        Logger.Error(e);
                    }
                }

                await next();
            });

            app.UseEndpoints(endpoints =>
            {
                // The service adds its own endpoints first. Then GET on "/" answers with the
                // assembly name, and the typed gRPC service is mapped.
                CurrentService.ConfigEndpoints(endpoints);
                endpoints.MapGet("/", HelloWorld);
                endpoints.MapGrpcService<TRPCService>();
            });
        }


        /// <summary>
        /// GetType() is the concrete derived controller, so the reply is the full name of the
        /// assembly that declares that subclass, including version, culture and public key token.
        /// </summary>
        async Task HelloWorld(HttpContext context)
        {
            await context.Response.WriteAsync($"{GetType().Assembly.FullName}");
        }
        /// <summary>
        /// Returns a logger whose category is the concrete service type chosen by ServiceType. Any
        /// other value falls back to requesting the non-generic ILogger.
        /// </summary>
        protected override ILogger GetMsLogger(IHost host,
            MELDADEXFlashServiceConfig serviceConfig)
        {
            switch (base.ServiceType)
            {
                case MELDADEXFlashServiceType.Hub:
                    return host.Services.GetRequiredService<ILogger<THub>>();
                case MELDADEXFlashServiceType.InputGateway:
                    return host.Services.GetRequiredService<ILogger<TInput>>();
                case MELDADEXFlashServiceType.OutputGateway:
                    return host.Services.GetRequiredService<ILogger<TOutput>>();
                case MELDADEXFlashServiceType.BoProcessor:
                    return host.Services.GetRequiredService<ILogger<TProcessor>>();
                case MELDADEXFlashServiceType.CustomService:
                    return host.Services.GetRequiredService<ILogger<TCustomService>>();
            }

            return host.Services.GetRequiredService<ILogger>();
        }


    }
}
