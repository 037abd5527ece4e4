/*
 * Sets up, installs, verifies, runs and stops a group of OS services, all started from this same
 * executable with different arguments. OnInitialize reads settings from its init argument and
 * builds the shared managers in dependency order: config, memory cache, vault, context, SQL data,
 * then proxy. For a hub it collects the gateways, processors and custom service into
 * FlashContext.RelatedServices. Install, Uninstall, Stop and Verify then act on those related
 * services and on this service. Run waits until Verify succeeds, starts the related services, then
 * hosts this service in Kestrel with this controller as the startup object.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Data;
using ServiceProvider = MELDADEX.Framework.MVVM.ServiceProvider;


namespace MELDADEX.Communication.Flash.Controllers
{
    /// <summary>
    /// The controller the management of the service
    /// </summary>
    public abstract class MELDADEXFlashController : MELDADEXFlashComponent<MELDADEXFlashControllerInitArgument>,
                                               IRMHFlashController
    {
        /// <summary>
        /// The retry interval in milliseconds
        /// </summary>
        protected virtual int RetryStartServiceInterval { get; } = 5000;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MELDADEXFlashController() : base()
        {
            // The path of the running executable with ".exe" appended. InstallService registers
            // every service with this binary, so hub, gateways and processors all run the same
            // program and differ only in their command-line arguments.
            this.BinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{AppDomain.CurrentDomain.FriendlyName}.exe");
        }

        /// <summary>
        /// Set from the init argument in OnInitialize. CreateHostBuilder resolves the HTTPS
        /// certificate under this folder.
        /// </summary>
        public string SslCertFolder { get; protected set; }

        public string ConfigFile { get; protected set; }

        /// <summary>
        /// The identity properties read from InitArgument. For a hub, OnInitialize overwrites
        /// ServiceId and ServiceName with the values from the hub config, so they are only final
        /// after initialization.
        /// </summary>
        public MELDADEXFlashServiceType ServiceType => this.InitArgument.ServiceType;

        public Guid ServiceId => this.InitArgument.ServiceId;

        public string ServiceName => this.InitArgument.ServiceName;

        public bool IsServerSide => this.InitArgument.IsServerSide;

        public string BinPath { get; set; }

        public Task Install()
        {
            return this.OnInstall();
        }

        public Task Uninstall()
        {
            return this.OnUninstall();
        }

        public Task Reinstall()
        {
            return this.OnReinstall();
        }

        public Task Run()
        {
            return this.OnRun();
        }

        public Task<bool> Verify()
        {
            return this.OnVerify();
        }

        public Task Stop()
        {
            return this.OnStop();
        }

        /// <summary>
        /// Finds a service's config in the hub config by type and component id. A hub always gets
        /// the hub config itself. The custom service is matched by type alone, and serviceId is
        /// ignored for it. It returns null for an empty list, an id with no match, a null custom
        /// service, or an unlisted type.
        /// </summary>
        public MELDADEXFlashServiceConfig GetServiceConfig(MELDADEXFlashServiceType serviceType, Guid serviceId)
        {
            var hubConfig = this.ConfigManager.HubConfig;
            switch (serviceType)
            {
                case MELDADEXFlashServiceType.Hub:
                    {
                        return hubConfig;
                    }
                case MELDADEXFlashServiceType.InputGateway:
                    {
                        if (hubConfig.InputGateways.Any())
                            return hubConfig.InputGateways.FirstOrDefault(x => x.ComponentID == serviceId);
                        break;
                    }
                case MELDADEXFlashServiceType.OutputGateway:
                    {
                        if (hubConfig.OutputGateways.Any())
                            return hubConfig.OutputGateways.FirstOrDefault(x => x.ComponentID == serviceId);
                        break;
                    }
                case MELDADEXFlashServiceType.BoProcessor:
                    {
                        if (hubConfig.BoProcessors.Any())
                            return hubConfig.BoProcessors.FirstOrDefault(x => x.ComponentID == serviceId);
                        break;
                    }
                case MELDADEXFlashServiceType.CustomService:
                    {
                        if (hubConfig.CustomService != null)
                            return hubConfig.CustomService;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// The order matters. Each manager is given values that the managers before it produced.
        /// The cache, vault, context and SQL managers all read ConfigManager.HubConfig.
        /// FlashContext also takes the vault and cache managers. Any manager that is already
        /// initialized is left as it is.
        /// </summary>
        protected override void OnInitialize(MELDADEXFlashControllerInitArgument argument)
        {
            // Registration runs first, so the service provider holds these instances before
            // anything is initialized.
            this.RegisterComponents();

            base.OnInitialize(argument);

            // The log file name is the service name with its spaces removed. For example, "Input
            // Gateway" becomes "InputGateway". With no name, the log file is named after the
            // service type.
            if (!this.Logger.IsInitialized)
            {
                var initLoggerArg = new MELDADEXLoggerInitArgument()
                {
                    SourceName = this.ServiceName,
                    Folder = argument.LogFolder,
                    FileName = this.ServiceName?.Replace(" ", string.Empty) ?? this.ServiceType.ToString(),
                    IsRollingTraceListener = true
                };
                this.Logger.Initialize(initLoggerArg);
            }

            this.ConfigFile = argument.ConfigFile;
            this.SslCertFolder = argument.SslCertFolder;

            // This runs before ConfigManager.Initialize, so the hub config file is checked and
            // repaired before it is loaded. The async call is waited on synchronously, so
            // initialization blocks until it finishes.
            if (this.ServiceType == MELDADEXFlashServiceType.Hub &&
                !string.IsNullOrWhiteSpace(this.ConfigFile))
            {
                Task.Run(async () =>
                {
                    await this.ConfigManager.ValidateAndRepairConfigFile(this.ConfigFile);
                }).GetAwaiter().GetResult();
            }

            if (!this.ConfigManager.IsInitialized)
            {
                var condigManagerInitArgument = new MELDADEXFlashConfigManagerInitArgument()
                {
                    ConfigFile = ConfigFile,
                    ServiceType = argument.ServiceType,
                    ServiceName = argument.ServiceName,
                    ServiceId = argument.ServiceId,
                    Logger = argument.Logger
                };

                this.ConfigManager.Initialize(condigManagerInitArgument);
            }

            if (!this.MemoryCacheManager.IsInitialized)
            {
                this.MemoryCacheManager.Initialize(new MELDADEXFlashMemoryCacheManagerInitArgument()
                {
                    HubConfig = this.ConfigManager.HubConfig,
                });

                // On the server side, the logger is given the cache's event cache, so logged
                // events also reach it.
                if (IsServerSide)
                    ((IRMHFlashLogger)(object)this.Logger).FlashEventCache = this.MemoryCacheManager.GetEventCache();
            }

            if (!this.VaultManager.IsInitialized)
            {
                var vaultInitArgument = new MELDADEXFlashVaultManagerInitArgument()
                {
                    VaultConfigs = this.ConfigManager.HubConfig.Vaults.ToList(),
                    RuntimeConfig = this.ConfigManager.RuntimeConfig,
                    Folder = argument.VaultFolder,
                    Logger = this.Logger
                };
                this.VaultManager.Initialize(vaultInitArgument);
            }

            if (!this.FlashContext.IsInitialized)
            {
                this.FlashContext.Initialize(new MELDADEXFlashContextInitArgument()
                {
                    HubConfig = this.ConfigManager.HubConfig,
                    Logger = this.Logger,
                    VaultManager = this.VaultManager,
                    CacheManager = this.MemoryCacheManager
                });
            }

            if (!this.SqlDataManager.IsInitialized)
            {
                this.SqlDataManager.Initialize(new MELDADEXSqlDataManagerInitArgument()
                {
                    ConnectionString = this.ConfigManager.HubConfig.MainDatabaseConnectionString,
                    Logger = this.Logger
                });
            }

            // The list is cleared first so that calling OnInitialize again does not add each
            // related service twice.
            this.FlashContext.RelatedServices.Clear();
            if (this.ServiceType == MELDADEXFlashServiceType.Hub)
            {
                // A hub takes its id and name from its own config, whatever it was started with.
                // Every gateway, processor and the custom service then become related services, so
                // install, stop, verify and run act on them too.
                this.InitArgument.ServiceId = this.ConfigManager.HubConfig.ComponentID;
                this.InitArgument.ServiceName = this.ConfigManager.HubConfig.ServiceName;
                foreach (var inputGateway in this.ConfigManager.HubConfig.InputGateways)
                {
                    this.FlashContext.RelatedServices.Add(inputGateway);
                }

                foreach (var outputGateway in this.ConfigManager.HubConfig.OutputGateways)
                {
                    this.FlashContext.RelatedServices.Add(outputGateway);
                }

                foreach (var boProcess in this.ConfigManager.HubConfig.BoProcessors)
                {
                    this.FlashContext.RelatedServices.Add(boProcess);
                }

                // The custom service is added as it stands, without the null check that
                // GetServiceConfig makes.
                this.FlashContext.RelatedServices.Add(this.ConfigManager.HubConfig.CustomService);
            }
            else
            {
                // A non-hub service started without a name looks up its own entry by type and id
                // and takes the name from there.
                if (string.IsNullOrWhiteSpace(this.ServiceName))
                {
                    var serviceConfig = this.GetServiceConfig(argument.ServiceType, argument.ServiceId);
                    this.InitArgument.ServiceName = serviceConfig.ServiceName;
                }
            }

            // The proxy manager has no IsInitialized check. It is initialized on every call, and
            // it uses the ServiceId and ServiceName resolved above.
            this.ProxyManager.Initialize(new MELDADEXFlashServiceProxyManagerInitArgument()
            {
                HubConfig = this.ConfigManager.HubConfig,
                FromService = this.ServiceId,
                ServiceName = this.ServiceName,
                Logger = this.Logger
            });
        }

        /// <summary>
        /// Each manager is registered only if its interface is not registered yet, so the first
        /// registration wins across controllers. The memory cache manager is not registered here.
        /// </summary>
        protected virtual void RegisterComponents()
        {
            if (!ServiceProvider.Instance.IsRegistered<IRMHFlashConfigManager>())
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHFlashConfigManager>(this.ConfigManager);
            }

            if (!ServiceProvider.Instance.IsRegistered<IRMHFlashServiceProxyManager>())
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHFlashServiceProxyManager>(this.ProxyManager);
            }

            if (!ServiceProvider.Instance.IsRegistered<IRMHFlashVaultManager>())
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHFlashVaultManager>(this.VaultManager);
            }

            if (!ServiceProvider.Instance.IsRegistered<IRMHDataManager>())
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHDataManager>(this.SqlDataManager);
            }

            if (!ServiceProvider.Instance.IsRegistered<IRMHFlashContext>())
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHFlashContext>(this.FlashContext);
            }
        }

        /// <summary>
        /// This service is installed first, then each related service in list order. It throws on
        /// the first failure, and services installed before that point stay installed.
        /// </summary>
        protected virtual Task OnInstall()
        {
            return Task.Run(() =>
            {
                if (!InstallService(this.ServiceType, this.ServiceName, this.ServiceId, this.ConfigFile))
                {
                    throw new Exception($"Cannot install {ServiceName}.");
                }

                foreach (var service in this.FlashContext.RelatedServices)
                {
                    if (!InstallService(service.ServiceType, service.ServiceName, service.ComponentID, this.ConfigFile))
                    {
                        throw new Exception($"Cannot install {service.ServiceName}.");
                    }
                }
            });
        }

        /// <summary>
        /// With no service name it does nothing. Otherwise it stops all services before deleting
        /// them. Related services are deleted before this one, and the first failed delete throws.
        /// On other operating systems nothing is deleted.
        /// </summary>
        protected virtual async Task OnUninstall()
        {
            if (string.IsNullOrEmpty(this.ServiceName))
            {
                return;
            }

            await this.Stop();

            if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
            {
                foreach (var service in this.FlashContext.RelatedServices)
                {
                    if (!ServiceHelper.DeleteService(service.ServiceName, 3))
                    {
                        throw new Exception($"Cannot uninstall {service.ServiceName}.");
                    }
                }

                if (!ServiceHelper.DeleteService(this.ServiceName, 3))
                {
                    throw new Exception($"Cannot uninstall {ServiceName}.");
                }
            }
        }

        /// <summary>
        /// This goes through the public Uninstall and Install, so overridden OnUninstall and
        /// OnInstall are used.
        /// </summary>
        protected virtual async Task OnReinstall()
        {
            await this.Uninstall();
            await this.Install();
        }

        /// <summary>
        /// The loop blocks the thread with Thread.Sleep between checks and only ends once Verify
        /// succeeds. With the default 5000 ms interval, the message shows "0:00:05".
        /// </summary>
        protected virtual async Task OnRun()
        {
            this.Logger.Info($"Verifying Service {this.ServiceName}. ");

            var isVerified = await this.Verify();
            while (!isVerified)
            {
                this.Logger.Info($"Service {this.ServiceName} is not valid. Rertry after {TimeSpan.FromMilliseconds(this.RetryStartServiceInterval).ToString("g")}.");

                Thread.Sleep(this.RetryStartServiceInterval);

                isVerified = await this.Verify();
            }

            // ProcessService is async void, so each related service is started without waiting.
            // The loop moves on before any start finishes.
            foreach (var relatedService in this.FlashContext.RelatedServices)
            {
                this.Logger.Info($"Starting Service {relatedService.ServiceName}. ");
                ProcessService(relatedService.ServiceType, relatedService);
            }

            this.Logger.Info($"Get the config for {this.ServiceName}.");
            // The "as" cast gives null if the stored config is not a MELDADEXFlashServiceConfig.
            // CreateHostBuilder reads its fields directly.
            var currentConfig = this.ConfigManager.Get(this.ServiceId) as MELDADEXFlashServiceConfig;

            this.Logger.Info($"Create host builder for {this.ServiceName}.");
            var host = this.CreateHostBuilder(currentConfig).Build();

            this.Logger.Info($"Register window log for {ServiceName}.");
            this.Logger.RegisterMsLogger(this.GetMsLogger(host, currentConfig));

            this.Logger.Info($"Starting Service {this.ServiceName}.");
            // RunAsync only completes when the host shuts down, so OnRun stays pending for the
            // whole life of the service.
            await host.RunAsync();
        }

        /// <summary>
        /// Related services are stopped before this one, and each StopService call is given 30.
        /// Their results are not checked, so Stop never fails because of a service. It does nothing
        /// with no name or on other operating systems.
        /// </summary>
        protected virtual Task OnStop()
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(this.ServiceName))
                {
                    return;
                }

                if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
                {
                    foreach (var service in this.FlashContext.RelatedServices)
                    {
                        ServiceHelper.StopService(service.ServiceName, 30);
                    }

                    ServiceHelper.StopService(this.ServiceName, 30);
                }
            });
        }

        /// <summary>
        /// Returns false at the first related service, or at this service, that fails
        /// ServiceHelper.Verify. On operating systems other than Windows and Linux it returns true
        /// without checking.
        /// </summary>
        protected virtual Task<bool> OnVerify()
        {
            return Task.Run(() =>
            {
                if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
                {
                    foreach (var service in this.FlashContext.RelatedServices)
                    {
                        if (!ServiceHelper.Verify(service.ServiceName))
                        {
                            return false;
                        }
                    }

                    if (!ServiceHelper.Verify(this.ServiceName))
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Starts one configured service, passing this controller's config file path on to the
        /// overload below.
        /// </summary>
        protected void ProcessService(MELDADEXFlashServiceType serviceType, MELDADEXFlashServiceConfig config)
        {
            this.ProcessService(serviceType, config.ServiceName, config.ComponentID, this.ConfigFile);
        }

        /// <summary>
        /// If Verify fails, the service is installed but not started in this call. Only a service
        /// that verifies is started. Exceptions are caught and logged, because an async void method
        /// cannot pass them to a caller.
        /// </summary>
        protected async void ProcessService(MELDADEXFlashServiceType serviceType, string serviceName, Guid serviceID, string configFilePath)
        {
            try
            {
                await Task.Run(() =>
                {
                    if (!ServiceHelper.Verify(serviceName))
                    {
                        if (!this.InstallService(serviceType, serviceName, serviceID, configFilePath))
                        {
                            this.Logger.Info($"Cannot install {serviceName}.");
                        }
                        return;
                    }

                    ServiceHelper.StartService(serviceName);
                });
            }
            catch (Exception ex)
            {
                this.Logger.Info($"Cannot start {serviceName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Only the hub is installed with the NLA dependency flag. The arguments are the numeric
        /// service type, the id and "-c" with the quoted config path. For example, a gateway
        /// installs with "&lt;type number&gt; &lt;guid&gt; -c \"&lt;config path&gt;\"". It returns
        /// false on operating systems other than Windows and Linux.
        /// </summary>
        protected virtual bool InstallService(MELDADEXFlashServiceType serviceType, string serviceName, Guid serviceID, string configFilePath)
        {
            if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
            {
                var isDependOnNLA = serviceType == MELDADEXFlashServiceType.Hub;
                return ServiceHelper.InstallService(serviceName, BinPath, isDependOnNLA, $"{(int)serviceType} {serviceID} -c \"{configFilePath}\"");
            }

            return false;
        }

        /// <summary>
        /// Derived controllers supply the Microsoft logger that OnRun registers with this.Logger
        /// once the host is built.
        /// </summary>
        protected abstract Microsoft.Extensions.Logging.ILogger GetMsLogger(IHost host, MELDADEXFlashServiceConfig serviceConfig);

        /// <summary>
        /// Builds a host that can run as a Windows service under the configured name. It listens
        /// for HTTPS on every address at the configured port, using this controller as the startup
        /// object and ConfigureFlashServices for dependency injection. On Windows it also listens
        /// on the configured Url, and it logs to the Windows event log.
        /// </summary>
        protected IHostBuilder CreateHostBuilder(MELDADEXFlashServiceConfig serviceConfig)
        {
            return Host.CreateDefaultBuilder()
                .UseWindowsService(options =>
                {
                    options.ServiceName = serviceConfig.ServiceName;
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Linux does not let a second socket bind a port the wildcard address holds.
                    webBuilder.UseUrls(OperatingSystem.IsWindows() ? new[] {
                         $"https://0.0.0.0:{serviceConfig.Port}",
                         $"{serviceConfig.Url}:{serviceConfig.Port}"
                        } : new[] { $"https://0.0.0.0:{serviceConfig.Port}" });
                    webBuilder.UseSockets();

                    webBuilder.UseStartup((context) => this);

                    webBuilder.ConfigureKestrel(options =>
                    {
                        // Endpoints accept only HTTP/2 unless this is an input gateway, which also
                        // accepts HTTP/1.1.
                        var enableProtocol = HttpProtocols.Http2;
                        if (serviceConfig.ServiceType == MELDADEXFlashServiceType.InputGateway)
                        {
                            enableProtocol = HttpProtocols.Http1AndHttp2;
                        }

                        options.ConfigureEndpointDefaults(listenOptions =>
                        {
                            listenOptions.Protocols = enableProtocol;
                        });


                        options.ConfigureHttpsDefaults(https =>
                        {
                            var certFile = serviceConfig.PfxPath;
                            var privateKey = serviceConfig.PrivateKey;
                            // If either the PFX path or its private key is blank, the default
                            // certificate file in SslCertFolder and its fixed password are used.
                            // Path.Combine returns a rooted second path unchanged, so a rooted
                            // PfxPath or fallback path is kept as it is. A relative one is placed
                            // under SslCertFolder.
                            if (string.IsNullOrWhiteSpace(serviceConfig.PfxPath) ||
                                string.IsNullOrWhiteSpace(serviceConfig.PrivateKey))
                            {
                                certFile = Path.Combine(this.SslCertFolder, "mycert.pfx");
                                privateKey = "password";
                            }

                            https.ServerCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(this.SslCertFolder, certFile), privateKey);
                            // The server does not ask clients for a certificate.
                            https.ClientCertificateMode = ClientCertificateMode.NoCertificate;
                        });
                    });
                })
                .ConfigureServices(this.ConfigureFlashServices)
                .ConfigureLogging((context, logging) =>
                {
                    if (OperatingSystem.IsWindows())
                        logging.AddEventLog();
                });
        }

        /// <summary>
        /// Derived controllers supply these instances. RegisterComponents registers them, and
        /// OnInitialize initializes them in dependency order.
        /// </summary>
        public abstract IRMHFlashConfigManager ConfigManager { get; }
        public abstract IRMHFlashServiceProxyManager ProxyManager { get; }
        public abstract IRMHFlashVaultManager VaultManager { get; }
        public abstract IRMHFlashMemoryCacheManager MemoryCacheManager { get; }
        public abstract IRMHDataManager SqlDataManager { get; }
        public abstract IRMHFlashContext FlashContext { get; }
        /// <summary>
        /// CreateHostBuilder calls this to add services to the host's dependency injection
        /// container.
        /// </summary>
        public abstract void ConfigureFlashServices(HostBuilderContext hostContext, IServiceCollection services);
    }
}
