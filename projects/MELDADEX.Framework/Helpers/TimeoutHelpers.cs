/*
 * Runs an action on a task and waits up to the timeout, 5000 ms by default; if the task has not
 * finished by then, an exception with the given message is thrown, otherwise the success callback
 * runs.
 */
using System;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Helpers
{
    public static class TimeoutHelpers
    {
        public static void InvokeWithTimeout(Action action, int millisecondsTimeout = 5000, string timeoutErrorMessage = "Timeout occured", Action callbackWhenSuccessAction = null)
        {
            var task = Task.Factory.StartNew(() => action?.Invoke());
            task.Wait(millisecondsTimeout);
            if (task.IsCompleted == false)
            {
                throw new Exception(timeoutErrorMessage);
            }
            callbackWhenSuccessAction?.Invoke();
        }
    }
}
