/*
 * Shows a shared busy overlay while work runs on a BackgroundWorker. The most recently constructed
 * BusyIndicator becomes the static Instance, and every static method drives that one instance.
 * Each StartAsync overload hands its setup to ThreadHelper.RunInMainThread, shows the overlay and
 * starts the worker. On completion it hides the overlay, then either rethrows the worker's error
 * or runs the completion callback. IsBusy changes toggle the control's Visibility, and the plain
 * Action overloads keep the worker running for at least MinimumWaiting seconds so the overlay does
 * not just flash.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MELDADEX.Framework.UI.Helpers;

namespace MELDADEX.Framework.UI.Controls
{
    public class BusyIndicator : Control
    {
        /// <summary>
        /// Default false; each change runs OnIsBusyPropertyChanged, which shows or collapses the
        /// control.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy",
            typeof(bool),
            typeof(BusyIndicator),
            new PropertyMetadata(false, OnIsBusyPropertyChanged));

        public static readonly DependencyProperty WaitingMessageProperty = DependencyProperty.Register(
            "WaitingMessage",
            typeof(string),
            typeof(BusyIndicator),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Minimum time in whole seconds, default 1, that the plain Action overloads keep the
        /// overlay up; Run compares it against a stopwatch.
        /// </summary>
        public static readonly DependencyProperty MinimumWaitingProperty = DependencyProperty.Register(
            "MinimumWaiting",
            typeof(int),
            typeof(BusyIndicator),
            new PropertyMetadata(1));

        /// <summary>
        /// Set by each constructor call, so with several indicators only the last one built
        /// receives Show, Hide and message updates; it is null until one is built.
        /// </summary>
        public static BusyIndicator Instance { get; private set; }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public string WaitingMessage { get => (string)GetValue(WaitingMessageProperty); set => SetValue(WaitingMessageProperty, value); }
        public int MinimumWaiting { get => (int)GetValue(MinimumWaitingProperty); set => SetValue(MinimumWaitingProperty, value); }

        static BusyIndicator()
        {
            // Makes the control use the default style keyed on this type instead of the one for
            // Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public BusyIndicator()
        {
            Instance = this;
        }

        public static void StartAsync(Action<BackgroundWorker> action)
        {
            StartAsync(action, string.Empty);
        }

        public static void StartAsync(Action<BackgroundWorker> action, string message)
        {
            StartAsync(action, null, message);
        }

        public static void StartAsync(Action<BackgroundWorker> action, Action<BackgroundWorker> complete, string message)
        {
            ThreadHelper.RunInMainThread(() =>
            {
                // A null action is ignored before anything is shown, so the overlay never appears
                // without work.
                if (action == null) return;
                var worker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                // The worker itself is passed to the action so it can report progress or check for
                // cancellation, which the two flags above enable.
                worker.DoWork += (s, e) => action(worker);
                worker.RunWorkerCompleted += (s, e) =>
                {
                    // Hidden first so a failing task still clears the overlay; on error, Throw
                    // rethrows the worker's exception with its original stack trace and the
                    // complete callback is skipped.
                    HideIndicator();
                    if (e.Error != null) ExceptionDispatchInfo.Throw(e.Error);
                    complete?.Invoke(worker);
                };
                ShowIndicator(message);
                worker.RunWorkerAsync();
            });
        }

        public static void StartAsync(Action action)
        {
            StartAsync(action, string.Empty);
        }

        public static void StartAsync(Action action, string message)
        {
            StartAsync(action, null, message);
        }

        public static void StartAsync(Action doAction, Action doAfter, string title)
        {
            ThreadHelper.RunInMainThread(() =>
            {
                if (doAction == null) return;
                var worker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                // Read here, before the worker starts, so the background thread does not touch the
                // dependency property; with MinimumWaiting 2 and an action taking 0.5 s, the
                // overlay stays up about 2 s.
                int stopThreadPeriod = Instance.MinimumWaiting;
                worker.DoWork += (s, e) => Run(doAction, stopThreadPeriod);
                worker.RunWorkerCompleted += (s, e) =>
                {
                    HideIndicator();
                    if (e.Error != null) ExceptionDispatchInfo.Throw(e.Error);
                    doAfter?.Invoke();
                };
                ShowIndicator(title);
                worker.RunWorkerAsync();
            });
        }

        public static void StartAsync(BackgroundWorker worker)
        {
            StartAsync(worker, string.Empty);
        }

        public static void StartAsync(BackgroundWorker worker, string message)
        {
            StartAsync(worker, null, message);
        }

        public static void StartAsync(BackgroundWorker worker, Action complete, string message)
        {
            ThreadHelper.RunInMainThread(() =>
            {
                // The caller owns this worker and its DoWork; only a completion handler is added
                // here, and it does not look at e.Error, so complete runs after a failure too.
                if (worker == null) return;
                int stopThreadPeriod = Instance.MinimumWaiting;
                worker.RunWorkerCompleted += (s, e) =>
                {
                    HideIndicator();
                    complete?.Invoke();
                };
                ShowIndicator(message);
                worker.RunWorkerAsync();
            });
        }

        public static void ShowIndicator()
        {
            ShowIndicator(string.Empty);
        }

        public static void ShowIndicator(string message)
        {
            // Does nothing when no indicator has been created.
            if (Instance == null) return;
            ThreadHelper.RunInMainThread(() =>
            {
                Instance.WaitingMessage = message;
                Instance.IsBusy = true;
            });
        }

        public static void UpdateProcessMessage(string message)
        {
            if (Instance == null) return;
            ThreadHelper.RunInMainThread(() =>
            {
                Instance.WaitingMessage = message;
            });
        }

        public static void HideIndicator()
        {
            if (Instance == null) return;
            ThreadHelper.RunInMainThread(() =>
            {
                // Clearing the message means a later ShowIndicator() without text does not show
                // the old text.
                Instance.WaitingMessage = string.Empty;
                Instance.IsBusy = false;
            });
        }

        private static void OnIsBusyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BusyIndicator).Visibility = (d as BusyIndicator).IsBusy ? Visibility.Visible : Visibility.Collapsed;
            // Right after the visibility change, the DoEvents extension is called on the
            // application dispatcher before the property change returns.
            Application.Current.Dispatcher.DoEvents();
        }

        private static void Run(Action action, int minimumWaiting)
        {
            var sw = Stopwatch.StartNew();
            action();
            // Polls in 100 ms steps after the action, so the wait rounds up to the next step: with
            // a 1 s minimum and a 250 ms action it sleeps about eight times and ends near 1.05 s.
            // An action that throws skips the wait.
            while (sw.Elapsed < TimeSpan.FromSeconds(minimumWaiting))
            {
                System.Threading.Thread.Sleep(100);
            }
            sw.Stop();
        }
    }
}
