/*
 * Finds the lowest free instance number by creating named mutexes in turn: the base name for 0,
 * then base_1, base_2 and so on. It returns the first number whose mutex did not already exist.
 * Each mutex grants full control to the world SID, so processes running under other accounts can
 * open the same names.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace MELDADEX.Framework.License.LicenseSpring.Helpers
{
    public static class MutexHelper
    {
        /// <summary>
        /// Holds the last created mutex so the claimed name stays open for the life of the process.
        /// </summary>
        private static Mutex mutex;

        public static int GetInstanceNumberUsingMutexName(string mutexBaseName)
        {
            int instanceNumber = 0;

            if (string.IsNullOrEmpty(mutexBaseName))
            {
                return instanceNumber;
            }

            // The loop ends only when a name is newly created.
            while (true)
            {
                bool createdNew;
                string mutexName;
                if (instanceNumber == 0)
                {
                    mutexName = mutexBaseName;
                }
                else
                {
                    mutexName = $"{mutexBaseName}_{instanceNumber}";
                }

                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                MutexSecurity secSettings = new MutexSecurity();
                secSettings.AddAccessRule(rule);

                mutex = MutexAcl.Create(true, mutexName, out createdNew, secSettings);

                if (createdNew)
                {
                    return instanceNumber;
                }

                instanceNumber++;
            }
        }
    }
}
