/*
 * Base for the setup wizard. It keeps a temporary copy of the main config for the wizard to edit.
 * FinalizeWizard applies the result by reinstalling the Flash service, writing the hub address to
 * the database, opening the firewall port and trusting the SSL certificate. Derived classes
 * provide the Flash controller, the config manager and the main config path. RunInSilent drives
 * the same finalize step without user pages, then exits the application with 0 on success or -1 on
 * error.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Central.Communication.Assistant.Helpers;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.UI.MVVM;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using MELDADEX.Central.Communication.Resources;

namespace MELDADEX.Central.Communication.Assistant.Controllers;

public abstract class MELDEZOWizardController : UIControllerBase, IRMHCWizardController
{
    public MELDEZOWizardController()
    {
        // The wizard works on a fixed temp.config in the user's temp folder, which
        // PrepareConfigFile fills before initialization.
        TempConfigFile = Path.Combine(Path.GetTempPath(), "temp.config");
        IsRunSilent = false;
    }

    public string TempConfigFile { get; set; }

    public bool IsRunSilent { get; set; }

    /// <summary>
    /// Returns an empty string on success, or an error message. Only a missing executable stops
    /// early; a certificate failure is reported after all service steps have run. The isRunSilent
    /// parameter, not the IsRunSilent property, decides whether the config file and database are
    /// written.
    /// </summary>
    public async Task<string> FinalizeWizard(MELDEZOWizardContext wizardContext, bool isRunSilent = false)
    {
        var error = string.Empty;
        // The base implementation asks the user to pick the executable through a file dialog.
        // Cancelling returns empty and ends the wizard here.
        var binPath = GetBinPathFromRegistry();
        if (string.IsNullOrWhiteSpace(binPath) || !File.Exists(binPath))
        {
            error = "Cannot find the execute file for Service.";
            return error;
        }

        FlashController.BinPath = binPath;

        var mainConfigFile = wizardContext.ConfigPath;
        if (string.IsNullOrWhiteSpace(mainConfigFile))
        {
            mainConfigFile = MainConfigFile;
        }

        // Uninstalls any service registered from the existing config before the config is
        // rewritten. The controller is disposed even when uninstall throws.
        if (File.Exists(mainConfigFile))
        {
            var controller = GetFlashController(mainConfigFile);
            try
            {
                controller.BinPath = binPath;
                Task.Run(async () => await controller.Uninstall()).GetAwaiter().GetResult();
            }
            finally
            {
                controller?.Dispose();
            }
        }

        // Stamps the current store ID onto the hub destination. Any failure is swallowed, and the
        // destination keeps its previous value.
        try
        {
            Task.Run(async () =>
            {
                var hubConfig = ConfigManager.HubConfig;
                var storeID = await StoreListHelper.GetCurrentStoreID();
                hubConfig.Destination = new Destination(storeID);
            }).GetAwaiter().GetResult();
        }
        catch
        { }

        // In silent mode the config on disk is not rewritten, so the later install uses whatever
        // file already exists.
        if (!isRunSilent)
        {
            ConfigManager.SaveAs(ConfigManager.HubConfig, mainConfigFile);
        }

        // Uninstalls again using the config just saved, so a service registered under the newly
        // saved settings is also removed before installing.
        if (File.Exists(mainConfigFile))
        {
            var controller = GetFlashController(mainConfigFile);
            try
            {
                controller.BinPath = binPath;
                Task.Run(async () => await controller.Uninstall()).GetAwaiter().GetResult();
            }
            finally
            {
                controller?.Dispose();
            }
        }

        if (!isRunSilent)
        {
            Task.Run(async () =>
            {
                var model = await MELDEZODataManager.Instance.GetMELDADEXCentralModel(false);
                model.IsForceUpdate = true;
                model.HubURL = string.IsNullOrWhiteSpace(wizardContext.ServerIp) ? ConfigManager.HubConfig.InputGateways[0].FullUrl : $"https://{wizardContext.ServerIp}:{ConfigManager.HubConfig.InputGateways[0].Port}";
                await MELDEZODataManager.Instance.SetMELDADEXCentralModel(model);
            }).GetAwaiter().GetResult();
        }

        // The rule name depends on whether the destination is the central server or a store. The
        // port always comes from the first input gateway, which must exist.
        FirewallRuleHelper.UpdateOrReCreateInboundRule(ConfigManager.HubConfig.Destination.IsToCentral ? Strings.Central_Server_FirewallRule_Name : string.Format(Strings.Central_Store_FirewallRule_Name, ConfigManager.HubConfig.Destination),
            ConfigManager.HubConfig.InputGateways[0].Port.ToString());

        // Installs the service from the final config. If no config file exists at this point,
        // nothing is installed and no error is returned.
        if (File.Exists(mainConfigFile))
        {
            var controller = GetFlashController(mainConfigFile);
            try
            {
                controller.BinPath = binPath;
                Task.Run(async () => await controller.Install()).GetAwaiter().GetResult();
            }
            finally
            {
                controller?.Dispose();
            }
        }

        // A custom certificate is used only when both PfxPath and PrivateKey are set. If that path
        // no longer exists, the file already at certPath is loaded with the custom key. Otherwise
        // the bundled mycert.pfx from the application folder is copied and opened with its default
        // password.
        var certPath = Path.Combine(FlashController.SslCertFolder, "mycert.pfx");
        var password = "password";
        if (!string.IsNullOrEmpty(ConfigManager.HubConfig.PfxPath) && !string.IsNullOrEmpty(ConfigManager.HubConfig.PrivateKey))
        {
            if (File.Exists(ConfigManager.HubConfig.PfxPath))
            {
                File.Copy(ConfigManager.HubConfig.PfxPath, certPath, true);
            }
            password = ConfigManager.HubConfig.PrivateKey;
        }
        else
        {
            File.Copy(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)!, "mycert.pfx"), certPath, true);
        }

        //Certification
        try
        {
            // The certificate is added to the local machine's trusted root store only when no
            // certificate with the same subject distinguished name is already there. Any failure,
            // including a wrong password, yields the certificate error message rather than an
            // exception.
            using var cer = new X509Certificate2(certPath, password);
            using var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.MaxAllowed);
            var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, cer.SubjectName.Name, false);
            if (certificates == null || (certificates != null && certificates.Count == 0))
            {
                store.Add(cer);
            }

            store.Close();
        }
        catch
        {
            error = "Cannot install Ceritificate. Please try to install it manually later.";
        }


        return error;
    }

    public abstract IRMHFlashController FlashController { get; }

    public abstract IRMHFlashConfigManager ConfigManager { get; }

    public abstract string MainConfigFile { get; }

    protected abstract IRMHFlashController GetFlashController(string mainConfigFile);

    protected override void RegisterComponents()
    {
        base.RegisterComponents();
        RegisterComponent<IRMHLogger>(MELDEZOLogger.Instance);
    }

    /// <summary>
    /// Creates the temp config first, so anything run during base initialization already finds it.
    /// </summary>
    protected override void OnInitialize()
    {
        PrepareConfigFile();
        base.OnInitialize();
    }

    /// <summary>
    /// Copies the current main config when present, overwriting any older temp file. Otherwise it
    /// writes a freshly created hub config, so the wizard always starts from a complete file.
    /// </summary>
    protected virtual void PrepareConfigFile()
    {
        if (File.Exists(MainConfigFile))
        {
            File.Copy(MainConfigFile, TempConfigFile, true);
        }
        else
        {
            File.WriteAllText(TempConfigFile, ConfigManager.CreateHubConfig().Serialize());
        }
    }

    protected virtual string GetBinPathFromRegistry()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Exe Files (.exe)|*.exe|All Files (*.*)|*.*",
            Title = "Select Flash Service executable file"
        };
        var result = dialog.ShowDialog();
        if (result != true)
        {
            return string.Empty;
        }

        return dialog.FileName;
    }

    /// <summary>
    /// Empty here. A derived class may supply an address for the silent run, which hands it to the
    /// services view model before validation.
    /// </summary>
    protected virtual string GetServerIP()
    {
        return string.Empty;
    }

    /// <summary>
    /// Does nothing unless both view models resolve to their concrete types. An exception from
    /// FinalizeWizard becomes the error message, and the outcome is logged before the application
    /// shuts down.
    /// </summary>
    protected void RunInSilent()
    {
        var mainVM = ServiceProvider.GetService<IRMHCWizardMainViewModel>() as MELDEZOWizardMainViewModel;
        var servicesVM = ServiceProvider.GetService<IRMHCWizardServicesConfigViewModel>() as MELDEZOWizardServicesConfigViewModel;
        if (mainVM != null && servicesVM != null)
        {
            servicesVM.RegionContext = mainVM.WizardContext;
            servicesVM.ServerIp = GetServerIP();
            var error = string.Empty;
            if (servicesVM.Validate())
            {
                try
                {
                    Task.Run(async () =>
                    {
                        error = await FinalizeWizard(mainVM.WizardContext, true);
                    }).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                MELDEZOLogger.Instance.Info("Services install successful.");
                Application.Current.Shutdown(0);
            }
            else
            {
                MELDEZOLogger.Instance.Error(error);
                Application.Current.Shutdown(-1);
            }
        }
    }
}
