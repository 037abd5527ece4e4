using System;
using System.Threading;

namespace MELDADEX.Framework.Extensions
{
    /// <summary>
    /// SingleGlobalInstance basically creates a mutex, and will wait (block)
    /// the specified amount of time (in millisconds) upon attempting to acquire
    /// a mutex (this is useful for a shutdown and startup sequence where the new process is starting just as
    /// the old one is shutting down.
    /// 
    /// Using the dispose pattern it will release the mutext when disposed. The benefit doing it this way is
    /// that if the process crashes the OS will cleanup resources that were acquired such as mutexes (unlike what
    /// might happen with native critical sections and mutexes.
    /// 
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/aa372909(VS.85).aspx"/>
    /// 
    /// For example:
    /// <![CDATA[
    /// using(SingleGlobalInstance instance = new SingleGlobalInstance(1000, "MyMutex"))
    /// {
    ///     Console.WriteLine("Running...   Only one instance");
    /// }
    /// ]]>
    /// </summary>
    public class SingleGlobalInstance : IDisposable
    {
        public bool _hasHandle;
        private Mutex _mutex;

        private void InitMutex(string mutextName)
        {
            string mutexId = string.Format("Global\\{0}-Mutex", mutextName);
            _mutex = new Mutex(false, mutexId);
        }
        /// <summary>
        /// Initializes a new instance of the SingleInstance class.
        /// </summary>
        /// <param name="timeOut">The time out.</param>
        public SingleGlobalInstance(int timeOut, string mutextName)
        {
            InitMutex(mutextName);
            try
            {
                if (timeOut < 0)
                    _hasHandle = _mutex.WaitOne(Timeout.Infinite, false);
                else
                    _hasHandle = _mutex.WaitOne(timeOut, false);

                if (_hasHandle == false)
                {
                    _mutex.Close();
                    throw new TimeoutException("Timeout waiting for exclusive access on SingleInstance");
                }
            }
            catch (AbandonedMutexException)
            {
                _hasHandle = true;
            }
        }
        public void Dispose()
        {
            if (_mutex != null)
            {
                if (_hasHandle)
                    _mutex.ReleaseMutex();
                _mutex.Close();

            }
        }
    }
}
