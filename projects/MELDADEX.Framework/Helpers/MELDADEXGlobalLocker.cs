/*
 * A named system-wide mutex held for the object's lifetime. The constructor waits 10 seconds by
 * default, or forever when the timeout is 0 or less, and throws TimeoutException on failure.
 * Dispose releases and closes the mutex, so use the lock in a using block.
 */
using MELDADEX.Framework.Structural;
using System;
using System.Threading;

namespace MELDADEX.Framework.Helpers
{
    public class MELDADEXGlobalLocker : IRMHComponent, IDisposable
    {
        #region Fields

        private Mutex mutexLock;
        private bool hasHandle = false;

        #endregion Fields

        #region Constructors

        public MELDADEXGlobalLocker(string name)
                : this(name, 10000)
        {
        }

        public MELDADEXGlobalLocker(string name, int timeOut)
        {
            this.mutexLock = new Mutex(false, GetMutexName(name));
            try
            {
                if (timeOut <= 0)
                {
                    timeOut = Timeout.Infinite;
                }

                this.hasHandle = mutexLock.WaitOne(timeOut, false);
                if (this.hasHandle == false)
                {
                    this.mutexLock.Close();
                    throw new TimeoutException("Timeout waiting for exclusive access on \"" + GetMutexName(name) + "\"");
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex still passes ownership to this thread, so it counts as
                // acquired.
                hasHandle = true;
            }
        }

        #endregion Constructors

        #region Methods

        public static bool Exists(string name)
        {
            if (!Mutex.TryOpenExisting(GetMutexName(name), out var mutex))
                return false;
            mutex.Dispose();
            return true;
        }

        public void Dispose()
        {
            if (this.mutexLock != null)
            {
                if (this.hasHandle)
                {
                    // ReleaseMutex must run on the thread that acquired the mutex, so dispose on
                    // the constructing thread.
                    mutexLock.ReleaseMutex();
                }

                this.mutexLock.Close();
            }
        }

        private static string GetMutexName(string name)
        {
            // Backslashes, slashes and colons are stripped, so names that differ only in those characters
            // share one mutex.
            return "Global\\MELDADEXMutex-" + name.Replace("\\", string.Empty).Replace(":", string.Empty).Replace("/", string.Empty);
        }

        #endregion Methods
    }
}
