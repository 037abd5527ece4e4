/*
 * Polled timers for ticker loops: nothing fires on its own, so the loop must keep calling Elapsed,
 * directly or through PassiveTimerCollection. Each PassiveTimer measures time with a Stopwatch
 * started at construction. When Interval, or a shorter forced time, has passed, Elapsed counts a
 * tick, runs ElapsedAction and restarts timing. Once the count is used up, the next due tick runs
 * CompleteAction instead and stops the watch, and the collection then drops that timer.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace MELDADEX.Framework.Diagnostics
{
    /// <summary>
    /// Simple Timer meant to be used inside of ticker loops.
    /// </summary>
    public class PassiveTimer
    {
        private Stopwatch watch;

        /// <summary>
        /// Consturctor.
        /// </summary>
        /// <param name="interval">Number of seconds</param>
        public PassiveTimer(int interval, Action elapsedAction) : this(TimeSpan.FromSeconds(interval), elapsedAction)
        {

        }

        /// <summary>
        /// With int.MaxValue as count, ElapsedTime can never exceed it, so these timers do not
        /// complete on their own.
        /// </summary>
        public PassiveTimer(TimeSpan interval, Action elapsedAction) : this(interval, int.MaxValue, elapsedAction, null)
        {
            
        }

        public PassiveTimer(int interval, int count, Action elapsedAction, Action completeAction) : this(TimeSpan.FromSeconds(interval), count, elapsedAction, completeAction)
        {

        }

        /// <summary>
        /// Alternate due time set by ForceElapsed; MaxValue means none, and Reset puts MaxValue
        /// back after every tick.
        /// </summary>
        TimeSpan forceElapsed = TimeSpan.MaxValue;
        public PassiveTimer(TimeSpan interval, int count, Action elapsedAction, Action completeAction)
        {
            Interval = interval;
            ElapsedCount = count;
            ElapsedAction = elapsedAction;
            CompleteAction = completeAction;
            watch = Stopwatch.StartNew();
        }


        /// <summary>
        /// Ticks counted so far; Reset does not clear it, so it accumulates over the timer's life.
        /// </summary>
        public int ElapsedTime { get; private set; }

        public TimeSpan Interval { get; set; }

        public int ElapsedCount { get; set; }

        public Action ElapsedAction { get; set; }

        public Action CompleteAction { get; set; }

        public void Reset()
        {
            watch.Restart();
            forceElapsed = TimeSpan.MaxValue;
        }

        public void ForceElapsed(TimeSpan time)
        {
            // Only a time shorter than Interval is accepted. Restarting the watch measures it from
            // now, so ForceElapsed of 2 s on a 10 s timer makes the next tick due 2 s after this
            // call.
            if (time < Interval)
            {
                forceElapsed = time;
                watch.Restart();
            }
        }

        public bool IsElapsed()
        {
            return watch.Elapsed >= Interval || watch.Elapsed >= forceElapsed;
        }

        public bool IsRunning()
        {
            return watch.IsRunning;
        }

        public void Elapsed()
        {
            if (IsElapsed())
            {
                ElapsedTime++;
                // Example with count 3: ticks 1 to 3 run ElapsedAction and tick 4 completes. A
                // forced tick never completes, because forceElapsed is only cleared by Reset after
                // this check.
                if (forceElapsed == TimeSpan.MaxValue && ElapsedTime > ElapsedCount)
                {
                    Complete();
                }
                else
                {
                    ElapsedAction?.Invoke();
                }

                // A completed timer has a stopped watch and is left stopped rather than restarted.
                if (IsRunning())
                {

                    Reset();
                }
            }
        }

        public void Complete()
        {
            CompleteAction?.Invoke();
            watch.Stop();
        }

    }

    public class PassiveTimerCollection : Collection<PassiveTimer>
    {
        public void Elapsed()
        {
            // Removal waits for a second loop because removing items during the foreach over Items
            // would invalidate its enumerator.
            List<PassiveTimer> removeTimers = new List<PassiveTimer>();
            foreach (var timer in Items)
            {
                timer.Elapsed();
                if (!timer.IsRunning())
                {
                    removeTimers.Add(timer);
                }
            }
            foreach (var timer in removeTimers)
            {
                Remove(timer);
            }
        }
    }
}
