/*
 * Hosts plug-in extensions for the service. When the state first becomes Register, LoadMef
 * composes the assemblies in the extensions folder and stores the exported command and background
 * extensions in the shared service context by Name. It then adds a built-in command extension,
 * initializes every extension and builds the command-to-extension map. The custom package
 * processors registered here read that same context to route commands and feedback. OnExecuteAsync
 * uses the WaitingTime countdowns to run each background extension on its own interval.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.PackageProcessors;
using MELDADEX.Framework.Helpers;
using System;
using System.Collections.Concurrent;
using System.Composition.Hosting;
using System.Composition.TypedParts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Base service that hosts command and background extensions.
/// </summary>
public abstract class MELDADEXFlashCustomService : MELDADEXFlashService<MELDADEXFlashCustomServiceConfig, MELDADEXFlashCustomServiceContext, MELDADEXFlashCustomServiceInitArgument>, IRMHFlashCustomService
{
    /// <summary>
    /// Length of one scheduler tick in milliseconds. Every OnExecuteAsync call subtracts it from
    /// each countdown, and it is also the shortest interval an extension can run at.
    /// </summary>
    private const int ProcessInterval = 1000;
    private const string MainControllerName = "Main";

    /// <summary>
    /// Gets the Extensions folder.
    /// </summary>
    public virtual string ExtensionFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Extensions");
    /// <summary>
    /// Gets the extension configuration folder.
    /// </summary>
    public virtual string ExtensionConfigFolder { get; }

    /// <summary>
    /// Extension's waiting time
    /// </summary>
    protected ConcurrentDictionary<Guid, int> WaitingTime { get; } = new ConcurrentDictionary<Guid, int>();

    /// <summary>
    /// MEF loaded flag
    /// </summary>
    protected virtual bool MefLoaded { get; set; }

    /// <summary>
    /// Fires when the State property value changed.
    /// </summary>
    protected override void OnStateChanged()
    {
        base.OnStateChanged();
        // Extensions are loaded at most once, on a change into Register. MefLoaded stays false
        // when the extensions folder is missing, so a later change into Register tries again.
        if (ServiceContext.State == MELDADEXFlashServiceState.Ready && !MefLoaded)
        {
            LoadMef();
        }
    }

    /// <summary>
    /// Registers package processors.
    /// </summary>
    protected override void RegisterPackageProcessors()
    {
        base.RegisterPackageProcessors();
        // These are registered after the base processors, and they reach extensions through the
        // service context that LoadMef fills.
        PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomFeedbackBoStatusProcessor());
        PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomFeedbackBoGroupStatusProcessor());
        PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomReceiveNewBoProcessor());
    }

    /// <summary>
    /// Handles the background process.
    /// </summary>
    /// <param name="stoppingToken">The stopping token.</param>
    protected override Task OnExecuteAsync(CancellationToken stoppingToken)
    {
        if (ServiceContext.State == MELDADEXFlashServiceState.Ready)
        {
            foreach (var extension in ServiceContext.BackgroundExtensions.Values)
            {
                // Countdown example for an extension with a 5000 ms interval: seeded at 5000, it
                // falls by 1000 per call and reaches 0 on the fifth call. The sixth call runs
                // Execute and resets it to 5000, and the same call subtracts 1000, so the
                // extension then runs on every fifth call. An interval of 200 is raised to 1000,
                // so that extension runs on every call.
                if (WaitingTime[extension.ExtensionGuid] <= 0)
                {
                    try
                    {
                        extension.Execute();
                        WaitingTime[extension.ExtensionGuid] = Math.Max(extension.ProcessInterval, ProcessInterval);
                    }
                    catch (Exception ex)
                    {
                        // A failed run leaves its countdown at or below zero, so the extension is
                        // retried on the next call, and the exception does not stop the other
                        // extensions.
                        Logger.Error(ex);
                    }
                }
                WaitingTime[extension.ExtensionGuid] -= ProcessInterval;
            }
        }

        return base.OnExecuteAsync(stoppingToken);
    }

    /// <summary>
    /// Loads the MEF.
    /// </summary>
    private void LoadMef()
    {
        Logger.Info("Start loading Background extension");
        if (!Directory.Exists(ExtensionFolder))
        {
            return;
        }

        MefLoaded = true;
        var catalog = new RecursiveDirectoryCatalog(ExtensionFolder);
        using (var container = new ContainerConfiguration().WithAssemblies(catalog.Assemblies).CreateContainer())
        {
            var commandExtensions = container.GetExports<IRMHFlashCommandExtension>();
            // ToDictionary throws if two exported extensions share a Name, because Name is the key
            // every processor uses for lookups.
            ServiceContext.CommandExtensions = commandExtensions.ToDictionary(o => o.Name, o => o);
            var backgroundExtensions = container.GetExports<IRMHFlashBackgroundExtension>();
            ServiceContext.BackgroundExtensions = backgroundExtensions.ToDictionary(o => o.Name, o => o);
        }
        var mainController = new MELDADEXFlashCustomServiceExtension();
        mainController.Initialize(new MELDADEXFlashExtensionInitArgument()
        {
            HubProxy = HubProxy,
            Config = Configuration,
            Logger = Logger,
            FlashContext = FlashContext,
            ServiceContext = ServiceContext
        });
        // Add throws if an exported command extension already uses this Name. The
        // UpdateBOGroupStatus mapping points at the built-in extension, whose feedback command
        // carries that name.
        ServiceContext.CommandExtensions.Add(mainController.Name, mainController);
        ServiceContext.CommandExtensionMapper["UpdateBOGroupStatus"] = mainController.Name;
        foreach (var extension in ServiceContext.CommandExtensions.Values)
        {

            extension.Initialize(new MELDADEXFlashExtensionInitArgument()
            {
                HubProxy = HubProxy,
                Config = Configuration,
                Logger = Logger,
                FlashContext = FlashContext,
                ServiceContext = ServiceContext
            });
            foreach (var command in extension.CommandNames)
            {
                // A command name listed by several extensions ends up mapped to whichever
                // extension is enumerated last.
                ServiceContext.CommandExtensionMapper[command] = extension.Name;
            }
        }

        WaitingTime.Clear();
        foreach (var extension in ServiceContext.BackgroundExtensions.Values)
        {
            // Seeding the countdown with the extension's own interval delays its first run by that
            // interval instead of running it at once.
            WaitingTime.TryAdd(extension.ExtensionGuid, extension.ProcessInterval);
            // Each background extension reads its settings from a file named after its Name with a
            // .config suffix in ExtensionConfigFolder; only background extensions receive an
            // ExtensionConfig.
            var extConfig = MELDADEXFlashExtensionConfiguration.LoadFromFile(Path.Combine(ExtensionConfigFolder, $"{extension.Name}.config"), extension.UseCustomConfig);
            Logger.Info($"Loading {extension.Name} Background extension");
            extension.Initialize(new MELDADEXFlashExtensionInitArgument()
            {
                HubProxy = HubProxy,
                Config = Configuration,
                Logger = Logger,
                ExtensionConfig = extConfig,
                FlashContext = FlashContext,
                ServiceContext = ServiceContext
            });
            Logger.Info($"Load {extension.Name} Background extension successfull.");
        }
    }
}
