/*
 * Holds process-wide paths, licensing defaults and timing values for the store service, all as
 * mutable statics. The expression-bodied folder properties rebuild their path from AppName on
 * every read, so SetAppName or SetAppNameFromConfigPath moves the log, vault, config and app
 * folders. The fields with initializers keep whatever AppName held when the type first
 * initialized.
 */
using System;
using System.IO;

namespace MELDADEX.Central.Communication.Store
{
    public static class Constants
    {
        public static string AppName = "MELDADEX Central Flash Client";
        public static string ApiKey = "<LICENSESPRING_API_KEY>";
        public static string SharedKey = "<LICENSESPRING_SHARED_KEY>";
        public static string ProductCode = "rmhcc";
        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", AppName, "Logs") + Path.DirectorySeparatorChar;
        public static string VaultFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", AppName, "Vault") + Path.DirectorySeparatorChar;
        public static string ConfigFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", AppName, "MELDEZOStoreHub.config");
        public static string AppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", AppName) + Path.DirectorySeparatorChar;
        /// <summary>
        /// This path is built from ProductCode rather than AppName, so renaming the app does not
        /// move it.
        /// </summary>
        public static string LicensingAppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", "Licensing", ProductCode) + Path.DirectorySeparatorChar;
        public static string SslCertFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia") + Path.DirectorySeparatorChar;

        public static string ExtensionConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", AppName, "Extensions") + Path.DirectorySeparatorChar;

        public static int RetryStartServiceInterval = 5 * 1000;


        public static int WatchDogInterval = 2400;
        public static int PanicHeartbeat = 1;
        public static int GraceHeartbeat = 1;
        /// <summary>
        /// 14 * 24 * 60 evaluates to 20160; the flash context uses it when the configured grace
        /// period is 0.
        /// </summary>
        public static double GracePeriod = 14 * 24 * 60;


        public static void SetAppName(string appName)
        {
            if (AppName != appName)
            {
                AppName = appName;
            }
        }
        /// <summary>
        /// Takes the name of the folder that contains the config file as AppName; for example,
        /// X\Foo\MELDEZOStoreHub.config gives Foo. A blank or non-existent path leaves AppName
        /// unchanged.
        /// </summary>
        public static void SetAppNameFromConfigPath(string configPath)
        {
            if (string.IsNullOrWhiteSpace(configPath) is false && File.Exists(configPath))
            {
                var parentFolder = new DirectoryInfo(configPath).Parent;
                SetAppName(parentFolder.Name);
            }
        }
    }
}
