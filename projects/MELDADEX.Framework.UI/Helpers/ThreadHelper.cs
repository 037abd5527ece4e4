/*
 * Runs an action on the application's UI dispatcher thread. When called from another thread, it
 * queues the action with BeginInvoke without waiting for it, then calls DoEvents.
 */
using System;
using System.Threading;
using System.Windows;

namespace MELDADEX.Framework.UI.Helpers
{
    public static class ThreadHelper
    {
        public static void RunInMainThread(Action action)
        {
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
                Application.Current.Dispatcher.DoEvents();

                return;
            }

            action();
        }
    }
}
