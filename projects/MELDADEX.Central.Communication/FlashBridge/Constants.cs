/*
 * Holds the fixed names and paths shared by this library and the bridge application: log and vault
 * folders under the common application data folder, per-store vault file names, per-store mutex
 * names and a process title. IsAlive detects a running bridge only by whether a named mutex can be
 * opened, so GetBridgeAppName(storeID) is the name both sides must agree on.
 */
using System;
using System.Threading;
using System.IO;

namespace MELDADEX.Central.FlashBridge
{
    public static class Constants
    {
        private static String VaultConnectionString = "MELDADEXCentralFlashBridge";
        private static String BridgeAppName = "MELDADEX.Central.FlashBridge.Application";

        public static String LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", "MELDADEX Flash Bridge", "Logs") + Path.DirectorySeparatorChar;
        public static String VaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", "MELDADEX Flash Bridge", "Vault") + Path.DirectorySeparatorChar;

        public static String GetBridgeAppName()
        {
            return BridgeAppName;
        }

        /// <summary>
        /// Store 5 gives "MELDADEX.Central.FlashBridge.Application - 5", the name IsAlive probes
        /// for that store.
        /// </summary>
        public static String GetBridgeAppName(int storeID)
        {
            return String.Format("{0} - {1}", BridgeAppName, storeID);
        }

        public static String BridgeAppFolderPath = "FlashBridgeApplication";

        /// <summary>
        /// Store 3 gives the vault file name "MELDADEXCentralFlashBridge-3.db".
        /// </summary>
        public static String GetVaultConnectionString(int storeID)
        {
            return String.Format("{0}-{1}.db", VaultConnectionString, storeID);
        }

        public static int JobsProcessPerCall = 10;

        public static String GetProcessTitle(int storeID)
        {
            // Store 0 reads "For Central"; store 7 reads "For Store 7".
            return "MELDADEX Flash Bridge For " + (storeID == 0 ? "Central" : String.Format("Store {0}", storeID));
        }

        public static bool IsAlive(int storeID)
        {
            return IsAlive(GetBridgeAppName(storeID));
        }

        public static bool IsAlive(String appName)
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(appName, out mutex))
                return false;
            mutex.Dispose();
            return true;
        }
    }
}
