/*
 * Starts the store setup wizard as the store assistant starts: "-c <name>" sets the app name (the
 * folder that holds the store's MELDEZOStoreHub.config) before anything reads it, then the logger,
 * then the wizard controller, which opens the wizard. "-n" runs it silently (ConsoleArguments).
 */
using CommandLine;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Wizard.Controllers;
using MELDADEX.Framework.Arguments;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Wizard
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var arguments = Parser.Default.ParseArguments<ConsoleArguments>(e.Args).Value ?? new ConsoleArguments();
            if (!string.IsNullOrWhiteSpace(arguments.ClientName))
            {
                Constants.SetAppName(arguments.ClientName);
            }

            MELDEZOLogger.Instance.Initialize(new MELDADEXLoggerInitArgument
            {
                SourceName = "MELDEZO Store Wizard",
                Folder = Constants.LogFolder,
                FileName = "MELDEZOStoreWizard"
            });

            new MELDEZOStoreWizardController { IsRunSilent = arguments.Nowait }.Initialize();
        }
    }
}
