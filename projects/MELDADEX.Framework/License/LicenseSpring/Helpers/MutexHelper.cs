/*
 * Gives each running copy of the application a number by claiming the first free name in the
 * series base, base_1, base_2 and so on as a machine-wide mutex. The claimed mutex is kept in one
 * static field shared by the whole process. ReleaseMutex gives that name up so a later copy can
 * take the same number. Callers use GetInstanceNumberUsingMutexName at startup and ReleaseMutex at
 * shutdown.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace MELDADEX.Framework.License.LicenseSpring.Helpers
{
    public static class MutexHelper
    {
        /// <summary>
        /// Holds the mutex from the latest GetInstanceNumberUsingMutexName call; reset to null once
        /// released or found disposed.
        /// </summary>
        private static Mutex mutex;

        public static void ReleaseMutex()
        {
            try
            {
                if (mutex != null)
                {
                    // Mutex.ReleaseMutex throws ApplicationException when the calling thread does
                    // not own the mutex; that case is ignored and the field is kept.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                    mutex = null;
                }
            }
            catch (ApplicationException)
            {
            }
            catch (ObjectDisposedException)
            {
                mutex = null;
            }
        }

        /// <summary>
        /// Gets Instance number associated with a mutex name or create a mutex if the last instance is being released
        /// </summary>
        public static int GetInstanceNumberUsingMutexName(string mutexBaseName)
        {
            int instance = 0;

            if (string.IsNullOrEmpty(mutexBaseName)) return instance;

            while (true)
            {
                // Example: with base "App" the names tried are "App", "App_1", "App_2"; if the
                // first two already exist, the result is 2.
                string tempMutexName = instance == 0 ? mutexBaseName : $"{mutexBaseName}_{instance}";
                bool createNew;
                if (OperatingSystem.IsWindows())
                {
                // Checks if a mutex of the current name exist. If it exists, the CreateMutex method checks the current instance.
                // If no named mutex object exist, the CreateMutex method attempt to create a mutex.
                var mutexRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                // Granting the world SID full control lets copies run under different user
                // accounts open the same name.
                var securitySettings = new MutexSecurity();
                securitySettings.AddAccessRule(mutexRule);
                // initiallyOwned is true, so when createNew is true this thread owns the new
                // mutex; the loop ends only on a name no copy holds yet.
                mutex = MutexAcl.Create(true, tempMutexName, out createNew, securitySettings);
                }
                else mutex = new Mutex(true, tempMutexName, out createNew);
                if (createNew)
                {
                    break;
                }

                instance++;
            }
            return instance;
        }
    }
}
