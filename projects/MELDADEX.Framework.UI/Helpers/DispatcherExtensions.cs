/*
 * DoEvents lets the dispatcher run the work already queued to it before the caller goes on. On the
 * dispatcher's own thread it runs a nested frame until the queue drains to Background priority;
 * from another thread it waits until the dispatcher has reached that point.
 */
using System;
using System.Windows.Threading;

namespace MELDADEX.Framework.UI.Helpers
{
    public static class DispatcherExtensions
    {
        public static void DoEvents(this Dispatcher dispatcher)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                return;
            }

            var frame = new DispatcherFrame();
            dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
