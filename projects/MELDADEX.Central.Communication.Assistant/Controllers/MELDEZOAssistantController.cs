/*
 * Base for the monitoring assistant. It registers the logger and the view and view-model pairs for
 * each panel and dialog, and it discovers plug-in extensions from a folder and initializes each
 * one against the shared assistant context. It also answers two status questions: whether the hub
 * Windows service is installed, and which host the database holds as the hub address. Derived
 * classes supply the context and the folder of per-extension config files that LoadExtensions
 * reads, and loaded extensions end up in AssistantContext.Extensions.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Event_Viewer;
using System;
using System.IO;
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.ViewModels.Assistants;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Central.Communication.Assistant.Views.Assistants;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.UI.MVVM;
using System.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace MELDADEX.Central.Communication.Assistant.Controllers;

public abstract class MELDEZOAssistantController : UIControllerBase
{
    /// <summary>
    /// Defaults to an AssistantExtensions folder beside the entry executable. Overriding it changes
    /// where LoadExtensions scans.
    /// </summary>
    public virtual string ExtensionFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, "AssistantExtensions");

    public abstract MELDEZOAssistantContext AssistantContext { get; }

    public abstract string ExtensionConfigFolder { get; }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    /// <summary>
    /// Panels and their view models are registered lazily, while the two dialog pairs use plain
    /// registration. The logger is the shared singleton instance.
    /// </summary>
    protected override void RegisterComponents()
    {
        base.RegisterComponents();
        RegisterComponent<IRMHLogger>(MELDEZOLogger.Instance);

        RegisterLazyComponent<IRMHCAssistantMainPanelView, MELDEZOAssistantMainPanelView>();
        RegisterLazyComponent<IRMHCAssistantMainPanelViewModel, MELDEZOAssistantMainPanelViewModel>();

        RegisterLazyComponent<IRMHCAssistantDashboardView, MELDEZOAssistantDashboardV2View>();
        RegisterLazyComponent<IRMHCAssistantDashboardViewModel, MELDEZOAssistantDashboardV2ViewModel>();

        RegisterLazyComponent<IRMHCAssistantSettingsView, MELDEZOAssistantSettingsView>();
        RegisterLazyComponent<IRMHCAssistantSettingsViewModel, MELDEZOAssistantSettingsViewModel>();

        RegisterLazyComponent<IRMHCAssistantServicesView, MELDEZOAssistantServicesView>();
        RegisterLazyComponent<IRMHCAssistantServicesViewModel, MELDEZOAssistantServicesViewModel>();

        RegisterLazyComponent<IRMHCAssistantLogView, MELDEZOAssistantLogView>();
        RegisterLazyComponent<IRMHCAssistantLogViewModel, MELDEZOAssistantLogViewModel>();

        RegisterLazyComponent<IRMHCAssistantEventViewerView, MELDEZOAssistantEventViewerView>();
        RegisterLazyComponent<IRMHCAssistantEventViewerViewModel, MELDEZOAssistantEventViewerViewModel>();

        RegisterLazyComponent<IRMHCAssistantExtensionsView, MELDEZOAssistantExtensionsView>();
        RegisterLazyComponent<IRMHCAssistantExtensionsViewModel, MELDEZOAssistantExtensionsViewModel>();

        RegisterComponent<IRMHCAssistantExtensionConfigDialog, MELDEZOAssistantExtensionConfigDialog>();
        RegisterComponent<IRMHCAssistantExtensionConfigDialogViewModel, MELDEZOAssistantExtensionConfigDialogViewModel>();

        RegisterLazyComponent<IRMHCAssistantFailedJobView, MELDEZOAssistantFailedJobView>();
        RegisterLazyComponent<IRMHCAssistantFailedJobViewModel, MELDEZOAssistantFailedJobViewModel>();

        RegisterComponent<IRMHCAssistantFailedJobDetailDialog, MELDEZOAssistantFailedJobDetailDialog>();
        RegisterComponent<IRMHCAssistantFailedJobDetailDialogViewModel, MELDEZOAssistantFailedJobDetailDialogViewModel>();
    }

    /// <summary>
    /// Does nothing when the folder is missing. Otherwise every assembly under the folder,
    /// including subfolders, is composed, and each exported extension is initialized before it is
    /// recorded. An extension that throws stops the loop, so later extensions are not loaded.
    /// </summary>
    protected virtual void LoadExtensions()
    {
        if (!Directory.Exists(ExtensionFolder))
        {
            return;
        }

        var catalog = new RecursiveDirectoryCatalog(ExtensionFolder);
        // The container is disposed when the method returns, while the extension objects stay
        // referenced from the context list.
        using var container = new ContainerConfiguration()
            .WithAssemblies(catalog.Assemblies)
            .CreateContainer();
        var extensions = container.GetExports<IRMHFlashAssistantExtension>();

        foreach (IRMHFlashAssistantExtension? extension in extensions)
        {
            // An extension named Foo reads Foo.config from ExtensionConfigFolder.
            var extensionConfigFile = Path.Combine(ExtensionConfigFolder, extension.Name + ".config");
            var config = MELDADEXFlashExtensionConfiguration.LoadFromFile(extensionConfigFile);
            // The context Config must really be of the service config type named in the cast, or
            // the cast throws before the extension is initialized.
            extension.Initialize(new()
            {
                Config = (MELDADEXFlashServiceConfig)AssistantContext.Config,
                Logger = AssistantContext.Logger,
                ExtensionConfig = config,
                FlashContext = AssistantContext
            });
            // The recorded Version is the product version from the assembly file's version
            // resource. Assembly is the simple assembly name, without version or key.
            AssistantContext.Extensions.Add(new()
            {
                AssistantExtension = extension,
                DisplayName = extension.DisplayName,
                Assembly = extension.GetType().Assembly.GetName().Name,
                Version = FileVersionInfo.GetVersionInfo(extension.GetType().Assembly.Location)?.ProductVersion,
                ExtensionConfig = config,
                Name = extension.Name,
                Description = extension.Description
            });
        }
    }

    /// <summary>
    /// Returns false when no config manager or hub config is registered. Otherwise it looks for a
    /// Windows service whose name matches HubConfig.ServiceName exactly, using a case-sensitive
    /// comparison.
    /// </summary>
    public bool CheckServiceInstalled()
    {
        var isInstalled = false;
        var configManager = ServiceProvider.GetService<IRMHFlashConfigManager>();
        if (configManager != null && configManager.HubConfig != null)
        {
            var matchingService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == configManager.HubConfig.ServiceName);
            if (matchingService != null)
            {
                isInstalled = true;
            }
        }

        return isInstalled;
    }

    public string GetHubURLFromDataBase()
    {
        var hubIP = string.Empty;
        var model = AsyncHelper.RunSync(async () => await Data.Managers.MELDEZODataManager.Instance.GetMELDADEXCentralModel(false));

        if (model != null)
        {
            var hubURL = model.HubURL;
            if (Uri.TryCreate(hubURL, new UriCreationOptions(), out var httpURI))
            {
                hubIP = httpURI.Host;
            }
        }

        return hubIP;
    }
}
