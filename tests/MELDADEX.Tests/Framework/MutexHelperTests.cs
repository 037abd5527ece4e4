/*
 * Checks MutexHelper's instance numbering: while another thread holds the base mutex name, the
 * helper gets number 1, and ReleaseMutex frees that number for the next call.
 */
using System;
using System.Threading;
using MELDADEX.Framework.License.LicenseSpring.Helpers;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class MutexHelperTests
    {
        [Fact]
        public void A_second_running_copy_gets_number_1_and_ReleaseMutex_frees_it()
        {
            // The Global prefix puts the name in the machine-wide namespace rather than the
            // session one.
            var name = "Global\\MELDADEXTest-" + Guid.NewGuid().ToString("N");
            using var claimed = new ManualResetEventSlim();
            using var exit = new ManualResetEventSlim();
            // The first running copy holds the base name.
            var firstCopy = new Thread(() =>
            {
                // Owned on a separate thread because a mutex is reentrant for its owner; only
                // another thread's hold looks like another running copy.
                using var mutex = new Mutex(true, name, out _);
                claimed.Set();
                exit.Wait();
                mutex.ReleaseMutex();
            });
            firstCopy.Start();
            claimed.Wait();
            try
            {
                Assert.Equal(1, MutexHelper.GetInstanceNumberUsingMutexName(name));
                MutexHelper.ReleaseMutex();
                Assert.Equal(1, MutexHelper.GetInstanceNumberUsingMutexName(name));
                MutexHelper.ReleaseMutex();
            }
            finally
            {
                // Lets the thread release the mutex before the join, or Join would wait forever.
                exit.Set();
                firstCopy.Join();
            }
        }
    }
}
