/*
 * Reads and writes named values under a per-application key in the local-machine registry, inside
 * the folder named by MELDADEXRegistryFolder. On a 64-bit OS the path goes through Wow6432Node. A
 * read returns null when the key or value is absent. A write opens the key with write access and
 * creates it if opening fails, returning false only when creation also yields null.
 */
using Microsoft.Win32;
using System;
using System.Runtime.Versioning;

namespace MELDADEX.Framework.Helpers
{
    [SupportedOSPlatform("windows")]
    public static class RegistryHelper
    {
        #region Fields

        public const string MELDADEXRegistryFolder = "Retail Management Hero";

        #endregion Fields

        #region Methods

        public static object GetMELDADEXValue(string appName, string key)
        {
            using var regKey = GetRegKey(appName, false);
            return regKey?.GetValue(key);
        }

        public static bool SetMELDADEXValue(string appName, string key, object value)
        {
            var regKey = GetRegKey(appName, true);
            if (regKey == null)
            {
                // CreateSubKey opens the key if it exists and otherwise creates it, with write
                // access; local-machine writes normally need administrator rights.
                regKey = Registry.LocalMachine.CreateSubKey(GetRegpath(appName));
            }

            if (regKey == null)
            {
                return false;
            }

            using (regKey)
            {
                regKey.SetValue(key, value);
            }
            return true;
        }

        public static RegistryKey GetRegKey(string appName, bool writeable)
        {
            var path = GetRegpath(appName);
            var regKey = Registry.LocalMachine.OpenSubKey(path, writeable);
            return regKey;
        }

        private static string GetRegpath(string appName)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return $"SOFTWARE\\\\Wow6432Node\\\\{MELDADEXRegistryFolder}\\\\{appName}\\\\";
            }

            return $"SOFTWARE\\\\{MELDADEXRegistryFolder}\\\\{appName}\\\\";
        }

        #endregion Methods
    }
}
