/*
 * Runs the initial sync for the store whose hub config -c names: store, store key, database and
 * central server come from that config, and the report goes to the app's log folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Flash.Arguments;
using static MELDADEX.Central.Communication.Store.Constants;

namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // When the arguments don't parse, for example without -c, the sync doesn't run and the
            // exit code is -1.
            return await Parser.Default.ParseArguments<ConsoleArguments>(args)
                .MapResult(
                    async opts =>
                    {
                        SetAppNameFromConfigPath(opts.ConfigPath);
                        MELDEZOStoreConfigManager.Instance.Initialize(new MELDADEXFlashConfigManagerInitArgument { ConfigFile = opts.ConfigPath });
                        var hubConfig = MELDEZOStoreConfigManager.Instance.SpecificHubConfig;
                        // The central server URL comes from the first destination, across all
                        // output gateways, that is marked as going to central.
                        var centralConfig = hubConfig.OutputGateways.SelectMany(o => o.Destinations).FirstOrDefault(o => o.Destination.IsToCentral);

                        var businessLogic = new BusinessLogic();
                        businessLogic.Initialize(new BusinessLogicInitArgument
                        {
                            StoreID = (int)hubConfig.Destination,
                            StoreKey = hubConfig.StoreKey,
                            IsLogInitSync = hubConfig.AdditionalSettings.IsLogInitSync,
                            CentralRestServerUrl = centralConfig.DestinationUrl,
                            DbConnectionString = hubConfig.MainDatabaseConnectionString
                        });

                        // The u format writes the local time with colons (HH:mm:ss), which Windows
                        // file names don't allow, so they become hyphens.
                        string reportPath = Path.Combine(LogFolder, $"InitialSync - {DateTime.Now:u}".Replace(":", "-") + ".txt");
                        await businessLogic.Start(reportPath);
                        // The loop keeps the process alive while the business logic still reports
                        // IsRunning, checking every 500 ms.
                        while (businessLogic.IsRunning)
                        {
                            await Task.Delay(500);
                        }

                        Console.WriteLine($"Report: {reportPath}");
                        // The exit code is 0 whenever the run ends this way; errors met during the
                        // sync don't change it.
                        return 0;
                    },
                    errs => Task.FromResult(-1));
        }
    }
}
