/*
 * Loads plug-in extension assemblies from an extensions folder the first time the service reaches
 * the Running state. It then runs the loaded background extensions on per-extension countdowns
 * during each execution pass. Loading fills the shared service context with command and background
 * extensions keyed by name. It also fills a map from each command name to the extension name that
 * handles it, and the custom package processors registered here route incoming feedback and
 * commands through those dictionaries. Background extensions can only be counted down after
 * loading has seeded their entries in WaitingTime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components.PackageProcessorManagers;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.PackageProcessors;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Communication.Flash.Arguments;

namespace MELDADEX.Communication.Flash.Components
{
  public abstract class MELDADEXFlashCustomService : MELDADEXFlashService<MELDADEXFlashCustomServiceConfig, MELDADEXFlashCustomServiceContext, MELDADEXFlashCustomServiceInitArgument>, IRMHFlashCustomService
  {
    /// <summary>
    /// Amount taken off every background countdown on each execution pass, and the smallest value a
    /// countdown is reset to after a run.
    /// </summary>
    private const int    ProcessInterval   = 1000;
    private const string MainControllerName = "Main";
    public virtual string ExtensionFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Extensions");

    public virtual string            ExtensionConfigFolder { get; }
    /// <summary>
    /// Remaining wait per background extension, keyed by its GUID; the extension runs on a pass
    /// where its value is zero or below.
    /// </summary>
    protected      ConcurrentDictionary<Guid, int> WaitingTime { get; } = new ConcurrentDictionary<Guid, int>();
    protected virtual bool MefLoaded { get; set; }

    protected override void OnStateChanged()
    {
      base.OnStateChanged();
      // Base state handling runs first. MefLoaded prevents a second load, but it stays false when
      // the extensions folder is missing, so each later change into Running tries again.
      if (ServiceContext.State == MELDADEXFlashServiceState.Running && !MefLoaded)
        LoadMef();
    }

    protected override void RegisterPackageProcessors()
    {
      base.RegisterPackageProcessors();
      PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomFeedbackBoStatusProcessor());
      PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomFeedbackBoGroupStatusProcessor());
      PackageProcessors.RegisterProcessor(new MELDADEXFlashCustomReceiveNewBoProcessor());
    }

    protected override Task OnExecuteAsync(CancellationToken stoppingToken)
    {
      if (ServiceContext.State == MELDADEXFlashServiceState.Running)
      {
        foreach (var extension in ServiceContext.BackgroundExtensions.Values)
        {
          // Example: an interval of 3000 is seeded at 3000 and drops to 2000, 1000 and 0, so it
          // runs on the fourth pass. It is then reset to 3000 and reduced to 2000 in the same
          // pass, so it runs every third pass after that. An interval of 500 is raised to 1000
          // after its first run, so it then runs on every pass.
          if (WaitingTime[extension.ExtensionGuid] <= 0)
          {
            try
            {
              extension.Execute();
              WaitingTime[extension.ExtensionGuid] = Math.Max(extension.ProcessInterval, ProcessInterval);
            }
            catch (Exception e)
            {
              // A failed run leaves the countdown at or below zero, so the extension is retried on
              // the next pass.
              Logger.Error(e);
            }
          }

          WaitingTime[extension.ExtensionGuid] -= ProcessInterval;
        }
      }

      return base.OnExecuteAsync(stoppingToken);
    }

    private void LoadMef()
    {
      Logger.Info("Start loading Background extension");
      if (!Directory.Exists(ExtensionFolder))
        return;
      // Set before anything is loaded, so an exception further down does not trigger another load
      // on a later Running state.
      MefLoaded = true;
      var catalog = new RecursiveDirectoryCatalog(ExtensionFolder);
      using (var container = new ContainerConfiguration().WithAssemblies(catalog.Assemblies).CreateContainer())
      {
        var commands = container.GetExports<IRMHFlashCommandExtension>();
        ServiceContext.CommandExtensions = commands.ToDictionary(o => o.Name);

        var background = container.GetExports<IRMHFlashBackgroundExtension>();
        ServiceContext.BackgroundExtensions = background.ToDictionary(o => o.Name);
      }

      var coreFeedbackExtension = new MELDADEXFlashCustomServiceExtension();
      coreFeedbackExtension.Initialize(new MELDADEXFlashExtensionInitArgument()
                                       {
                                         HubProxy       = HubProxy,
                                         Config         = Configuration,
                                         Logger         = Logger,
                                         FlashContext   = FlashContext,
                                         ServiceContext = ServiceContext,
                                       });
      // The built-in extension is mapped first, so a loaded extension listing the same command
      // name replaces this entry. Later extensions likewise overwrite earlier ones for a shared
      // command.
      ServiceContext.CommandExtensionMapper["UpdateBOGroupStatus"] = coreFeedbackExtension.Name;
      foreach (var extension in ServiceContext.CommandExtensions.Values)
      {
        extension.Initialize(new MELDADEXFlashExtensionInitArgument()
                        {
                          HubProxy       = HubProxy,
                          Config         = Configuration,
                          Logger         = Logger,
                          FlashContext   = FlashContext,
                          ServiceContext = ServiceContext,
                        });
        foreach (var commandName in extension.CommandNames)
        {
          ServiceContext.CommandExtensionMapper[commandName] = extension.Name;
        }
      }

      // Countdowns are rebuilt so that only the currently loaded background extensions have
      // entries, each seeded with its own interval unraised.
      WaitingTime.Clear();

      foreach (var extension in ServiceContext.BackgroundExtensions.Values)
      {
        WaitingTime.TryAdd(extension.ExtensionGuid, extension.ProcessInterval);
        // Each background extension reads a settings file named after itself in
        // ExtensionConfigFolder; command extensions are given no ExtensionConfig.
        var extensionConfig = MELDADEXFlashExtensionConfiguration.LoadFromFile(Path.Combine(ExtensionConfigFolder, $"{extension.Name}.config"));

        Logger.Info($"Loading {extension.Name} Background extension");
        extension.Initialize(new MELDADEXFlashExtensionInitArgument()
                        {
                          HubProxy        = HubProxy,
                          Config          = Configuration,
                          Logger          = Logger,
                          ExtensionConfig = extensionConfig,
                          FlashContext    = FlashContext,
                          ServiceContext  = ServiceContext,
                        });
        Logger.Info($"Load {extension.Name} Background extension successfull.");
      }
    }
  }
}
