/*
 * Runs an action and, when it throws, waits and runs it again until it succeeds or the retries are
 * used up. The last exception is then rethrown with its original stack. The two-argument forms
 * wait 50 ms. count counts retries, not attempts: count 2 allows 3 calls in total.
 */
using System;

namespace MELDADEX.Framework.Helpers
{
    public static class RetryHelper
    {
        #region Methods

        /// <summary>
        /// Tries to execute the Action
        /// If an exception is cought then it retries with a delay of 50ms
        /// </summary>
        /// <param name="action">An action expression to retry</param>
        /// <param name="count">The number of times to retry</param>
        public static void Retry(Action action, int count)
        {
            Retry(action, count, 50);
        }

        /// <summary>
        /// Tries to execute the Action
        /// If an exception is cought then it retries with a delay based on the delay value
        /// </summary>
        /// <param name="action">An action expression to retry</param>
        /// <param name="count">The number of times to retry</param>
        /// <param name="delay">The delay between retries in milisecondswd</param>
        public static void Retry(Action action, int count, int delay)
        {
            var i = 0;
            while (true)
            {
                try
                {
                    action();
                    break;
                }
                catch
                {
                    // Every exception type counts as a failure and is retried.
                    i++;
                    // Example with count 2: the first two failures raise i to 1 and 2 and retry,
                    // and the third makes i 3, which exceeds 2, so it rethrows. A count of 0 or
                    // less means one attempt.
                    if (i > count)
                    {
                        throw;
                    }

                    // A delay of 0 or less retries at once; otherwise the wait blocks the thread
                    // through AsyncHelper.DelaySync.
                    if (delay > 0)
                    {
                        AsyncHelper.DelaySync(delay);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to execute the Function and return a result
        /// If an exception is cought then it retries with a delay of 50ms
        /// </summary>
        /// <param name="action">An function expression to retry</param>
        /// <param name="count">The number of times to retry</param>
        public static Tout Retry<Tout>(Func<Tout> action, int count)
        {
            return Retry(action, count, 50);
        }

        /// <summary>
        /// Tries to execute the Function and return a result
        /// If an exception is cought then it retries with a delay based on the delay value
        /// </summary>
        /// <param name="action">An function expression to retry</param>
        /// <param name="count">The number of times to retry</param>
        /// <param name="delay">The delay between retries in miliseconds</param>
        public static Tout Retry<Tout>(Func<Tout> action, int count, int delay)
        {
            var i = 0;
            while (true)
            {
                try
                {
                    // Returning from inside the try ends the loop on success, the same role break
                    // plays in the Action form.
                    return action();
                }
                catch
                {
                    i++;
                    if (i > count)
                    {
                        throw;
                    }

                    if (delay > 0)
                    {
                        AsyncHelper.DelaySync(delay);
                    }
                }
            }
        }

        #endregion Methods
    }
}
