/*
 * Blocks the calling thread until an async delegate finishes. Each method starts the delegate on
 * the default thread-pool scheduler through one shared TaskFactory, then unwraps the inner task
 * and waits on it. Because of this, the delegate's awaits do not resume on the caller's
 * synchronization context. GetResult rethrows the original exception rather than an
 * AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Helpers
{
    public static class AsyncHelper
    {
        #region Fields

        private static readonly TaskFactory _myTaskFactory = new
                                                             TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        #endregion Fields

        #region Methods

		/// <summary>
		/// Use this method to convert asynchronous method to synchronous one
		/// Change from 
		/// asyncClient.GetItem(id).GetAwaiter().GetResult();
		/// into AsyncHelper.RunSync(async () => await asyncClient.GetItem(id));
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="func"></param>
		/// <returns></returns>
		public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void DelaySync(int miliseconds)
        {
            // Blocks for the given milliseconds, and RetryHelper uses it to wait between attempts.
            _myTaskFactory.StartNew(async () => await Task.Delay(miliseconds)).Unwrap().GetAwaiter().GetResult();
        }

        #endregion Methods
    }
}
