/*
 * Starts the store service process. It parses the command line into ServiceArguments, points
 * Constants at the app folder named by the config path, and passes the config, service identity,
 * logger and folders to the MELDEZOStoreController singleton. Main awaits the controller's run and
 * logs the service name once the run returns. The exit code is 0 after a completed run and -1 when
 * the arguments fail to parse.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CommandLine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Helpers;
using static MELDADEX.Central.Communication.Store.Constants;

namespace MELDADEX.Central.Communication.Store
{
    public class Program
    {
        private const string LoggerFolderName = "C:\\ProgramData\\MELDADEX\\Store\\Logs";

        public static async Task<int> Main(string[] args)
        {
            #region Initiate
            // Lets SocketsHttpHandler use HTTP/2 over unencrypted connections.
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
            ServiceHelper.ServicePointManager_Init();

            // Relative paths then resolve against the executable's folder, whatever directory the
            // process was launched from.
            Environment.CurrentDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            var result = await Parser.Default.ParseArguments<ServiceArguments>(args)
                .MapResult(
                  (async opts =>
                  {
                      // Must come before the initializer below: LogFolder and VaultFolder are
                      // rebuilt from AppName on each read, while SslCertFolder keeps the value it
                      // got when Constants first initialized.
                      SetAppNameFromConfigPath(opts.ConfigPath);

                      var initArgs = new MELDADEXFlashControllerInitArgument
                      {
                          ConfigFile = opts.ConfigPath,
                          ServiceId = opts.ServiceID,
                          ServiceType = (MELDADEXFlashServiceType)opts.ServiceType,
                          Logger = MELDEZOLogger.Instance,
                          LogFolder = LogFolder,
                          VaultFolder = VaultFolder,
                          SslCertFolder = SslCertFolder
                      };
                      MELDEZOStoreController.Instance.Initialize(initArgs);

                      var serviceConfig = MELDEZOStoreController.Instance.GetServiceConfig(initArgs.ServiceType, initArgs.ServiceId);
                      await MELDEZOStoreController.Instance.Run();

                      MELDEZOLogger.Instance.Info($"Service {serviceConfig.ServiceName} is stopped. ");
                      return 0;
                  }),
                  (errs => Task.FromResult(-1)));

            return result;
        }
        #endregion
    }
}
