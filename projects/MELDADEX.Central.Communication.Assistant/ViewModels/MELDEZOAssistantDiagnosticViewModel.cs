/*
 * Offers three commands: install services, uninstall services, and start in debug mode. Each one
 * first reads FlashHubConfig and, when BinPath does not exist, asks the user to pick an
 * executable. Debug start copies the Flash and Framework library files from a relative packages
 * folder next to the executable, then launches it with the start type, component ID and config
 * file path.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Communication.Flash.Components.Services.Base;
using MELDADEX.Framework.UI;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    [SupportedOSPlatform("windows")]
    public class MELDEZOAssistantDiagnosticViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantDiagnosticViewModel
    {
        public ObservableCollection<UICommand> Commands { get; }

        /// <summary>
        /// A relative default resolved against the working directory; a file picked in the dialog
        /// replaces it.
        /// </summary>
        public virtual string BinPath { get; protected set; } = "..\\MELDADEX.Central\\Communication\\Central\\MELDADEX.Central.Communication.Central\\bin\\Debug\\net5.0\\MELDADEX.Central.Communication.Central.exe";

        public MELDEZOAssistantDiagnosticViewModel()
        {
            Commands = new ObservableCollection<UICommand>
            {
                new UICommand("Install services", ExecuteInstallServiceCommand),
                new UICommand("Uninstall services", ExecuteUninstallServiceCommand),
                new UICommand("Start services as Debug mode", ExecuteStartDebugServiceCommand)
            };
        }

        private void ExecuteInstallServiceCommand(object parameter)
        {
            var _ = FlashHubConfig;
            if (!File.Exists(BinPath))
            {
                ExecuteSelectBinPathCommand(null);
            }

            // Runs even if the dialog was cancelled and BinPath still does not exist.
            Controller.Install();
        }

        private void ExecuteUninstallServiceCommand(object parameter)
        {
            var _ = FlashHubConfig;
            if (!File.Exists(BinPath))
            {
                ExecuteSelectBinPathCommand(null);
            }

            Controller.Uninstall();
        }

        private void ExecuteStartDebugServiceCommand(object parameter)
        {
            var config = FlashHubConfig;
            if (!File.Exists(BinPath))
            {
                ExecuteSelectBinPathCommand(null);
            }

            // Checked again because the dialog may have been cancelled, leaving the path missing.
            if (File.Exists(BinPath))
            {
                try
                {
                    // Resolved against the working directory; the trailing backslash lets the
                    // subfolder names below be appended by plain concatenation.
                    string flashPath = Path.GetFullPath(@"..\..\..\..\..\..\..\..\..\Packages\MELDADEX\Debug\");
                    string binPath = Path.GetDirectoryName(BinPath);
                    var flashFiles = Directory.GetFiles(flashPath + @"Flash\net5.0\");
                    foreach (string flashFile in flashFiles)
                    {
                        // Overwrite is true, so files already in the executable's folder are
                        // replaced.
                        File.Copy(flashFile, Path.Combine(binPath, Path.GetFileName(flashFile)), true);
                    }

                    var frameworkFile = Directory.GetFiles(flashPath + @"Framework\net5.0\");
                    foreach (string file in frameworkFile)
                    {
                        File.Copy(file, Path.Combine(binPath, Path.GetFileName(file)), true);
                    }
                }
                catch (Exception ex) { }

                // Builds three quoted arguments plus the -c switch: "<start type as int>"
                // "<component ID>" -c "<config file>". This runs even if copying failed, since
                // that exception is swallowed.
                Process.Start(
                    BinPath, string.Format(@"""{0}"" ""{1}"" -c ""{2}""", (int)ServiceStartType.Normal, config.ComponentID, ConfigManager.ConfigFile));
            }
        }

        private void ExecuteSelectBinPathCommand(object parameter)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = "*.exe",
                Filter = "Exe|*.exe"
            };

            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true changes BinPath.
            if (result != true)
            {
                return;
            }

            BinPath = openFileDialog.FileName;
        }
    }
}
