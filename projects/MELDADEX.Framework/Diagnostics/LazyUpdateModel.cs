/*
 * Wraps one model instance and refreshes it through UpdateAction lazily, on read. GetModel runs
 * the update on its first call, or once the stopwatch shows more than UpdateInterval has passed,
 * and then restarts timing, so at most one update runs per interval.
 */
using System;
using System.Diagnostics;

namespace MELDADEX.Framework.Diagnostics
{
    public class LazyUpdateModel<T>
    {
        private Stopwatch stopWatch;
        private readonly T model;

        public LazyUpdateModel(T model, TimeSpan interval, Action<T> updateAction)
        {
            this.model = model;
            UpdateInterval = interval;
            UpdateAction = updateAction;
            stopWatch = new Stopwatch();
        }

        public TimeSpan UpdateInterval { get; set; }

        public Action<T> UpdateAction { get; set; }

        public T GetModel()
        {
            if (!stopWatch.IsRunning || stopWatch.Elapsed > UpdateInterval)
            {
                stopWatch.Reset();
                UpdateAction?.Invoke(model);
                stopWatch.Start();
            }

            return model;
        }
    }
}
