/*
 * Debounces an action: each Trigger call restarts a one-shot timer, so Action runs once, on a
 * thread-pool thread, only after UpdateInterval passes with no further Trigger.
 */
using System;
using System.Threading;

namespace MELDADEX.Framework.Diagnostics
{
    public class LazyAction
    {
        private readonly Timer timer;

        public LazyAction(TimeSpan interval, Action action)
        {
            UpdateInterval = interval;
            Action = action;
            // A due time and period of -1 create the timer disabled, so nothing runs until Trigger
            // is called.
            timer = new Timer(CallBack, null, -1, -1);
        }

        public TimeSpan UpdateInterval { get; set; }

        public Action Action { get; set; }

        private void CallBack(object state)
        {
            Action?.Invoke();
        }

        public void Trigger()
        {
            timer.Change((int)UpdateInterval.TotalMilliseconds, -1);
        }
    }
}
