/*
 * Wraps the licence service for the store application. It builds the service once, using timing
 * settings from configuration or built-in defaults, starts a background connectivity check, and
 * answers whether the licence is valid. Status messages from the service pass through
 * HandleStatusUpdate, which forwards them to the caller and shows a one-time warning when the
 * offline grace period begins. An exit request that arrives before setup completes is only
 * recorded, and it makes ValidateLicense fail. UpdateGraceOnExitSafe does nothing until
 * EnsureInitialized or ValidateLicense has created the service.
 */
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Framework.Logger;
using MELDADEX.Licensing;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MELDADEX.Central.Communication.Store.Assistant.Licensing
{
    internal sealed class LicenseCoordinator
    {
        /// <summary>
        /// Holds the wrapped callback built in the constructor, so every status passes through
        /// HandleStatusUpdate first.
        /// </summary>
        private readonly Action<string> _updateStatus;
        private readonly Action _showLicenseDialog;
        /// <summary>
        /// Null when configuration has no licence section or reading it throws; every default below
        /// then applies.
        /// </summary>
        private readonly MELDEZOStoreLicenseSetting _licenseSetting;
        private readonly string _storeId;

        private MeldadexLicenseService _licenseService;
        /// <summary>
        /// Becomes true only after Initialize returns; until then exitApp records
        /// _startupGraceExpired instead of closing the application.
        /// </summary>
        private bool _allowShutdown;
        private bool _startupGraceExpired;
        /// <summary>
        /// Set once the popup has been shown for the current grace period and cleared by the next
        /// non-grace status, so the popup appears once for each entry into grace.
        /// </summary>
        private bool _gracePeriodPopupShown; // Track if we've shown the grace period popup

        private LicenseMessages _messages;

        // Default timing constants
        private readonly uint _watchDogIntervalDefault = 40 * 60; // 40 minutes
        /// <summary>
        /// Units differ: the watchdog value is used as it stands, the heartbeats are in seconds,
        /// and the grace default is in hours, which EnsureInitialized converts to minutes.
        /// </summary>
        private readonly int _panicHeartbeatDefault = 60; // seconds
        private readonly int _graceHeartbeatDefault = 60; // seconds
        /// <summary>
        /// 14 * 24 = 336 hours, which becomes 20160 minutes.
        /// </summary>
        private readonly double _gracePeriodHoursDefault = 14 * 24; // 14 days in hours

        /// <summary>
        /// Null callbacks become no-ops, so later calls need no null checks; a missing store ID
        /// becomes "0", which is then attached to logged events.
        /// </summary>
        public LicenseCoordinator(Action<string> updateStatus, Action showLicenseDialog, string? storeId = null)
        {
            var originalUpdateStatus = updateStatus ?? new Action<string>(_ => { });
            _updateStatus = status => HandleStatusUpdate(status, originalUpdateStatus);
            _showLicenseDialog = showLicenseDialog ?? new Action(() => { });
            _messages = new LicenseMessages();
            _storeId = storeId ?? "0"; // Default to "0" if not provided
            // Any exception while reading configuration leaves the setting null instead of failing
            // construction.
            try { _licenseSetting = MELDEZOStoreConfigManager.Instance.SpecificHubConfig?.AdditionalSettings?.LisenceSpring; } catch { _licenseSetting = null; }
        }

        /// <summary>
        /// Always runs the original callback first. The popup decision depends only on whether the
        /// text contains the fixed remaining-time prefix. A run of grace statuses shows one popup;
        /// a non-grace status re-arms it, so the next grace status shows it again.
        /// </summary>
        private void HandleStatusUpdate(string status, Action<string> originalCallback)
        {
            // Call the original callback first
            originalCallback(status);

            // Check if this is a grace period status message
            bool isGracePeriodStatus = !string.IsNullOrWhiteSpace(status) &&
                                       status.Contains("Remaining time to use MELDADEX:");

            // Show popup only once when grace period starts
            if (isGracePeriodStatus && !_gracePeriodPopupShown)
            {
                _gracePeriodPopupShown = true;
                ShowGracePeriodPopup();
            }
            // Reset popup flag when grace period ends (back to online)
            else if (!isGracePeriodStatus && _gracePeriodPopupShown)
            {
                _gracePeriodPopupShown = false;
            }
        }

        /// <summary>
        /// Rounds the remaining time up to whole hours, so 335.2 hours shows as 336 and any
        /// positive time shows at least 1. Nothing is shown when there is no service or no time
        /// left. Errors are only logged, because this runs inside the status callback.
        /// </summary>
        private void ShowGracePeriodPopup()
        {
            try
            {
                // Get remaining time from the license service
                var remainingTime = _licenseService?.GetGracePeriodRemainingTime();

                if (!remainingTime.HasValue || remainingTime.Value <= TimeSpan.Zero)
                {
                    return; // No remaining time to show
                }

                // Convert to hours for display
                int remainingHours = (int)Math.Ceiling(remainingTime.Value.TotalHours);

                // Create localized popup message
                var popupMessage = _messages.FormatGracePeriodStartedPopup(remainingHours.ToString());

                // Show popup on UI thread
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Invoke moves the popup to the UI thread because statuses can arrive from the
                    // background connectivity task; with no current Application, nothing is shown.
                    MessageBox.Show(popupMessage, _messages.LicenseMessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
            catch (Exception ex)
            {
                try { MELDEZOLogger.Instance.Error("[LICENSE] ShowGracePeriodPopup error: " + ex.Message); } catch { }
            }
        }

        /// <summary>
        /// Runs once: later calls return immediately because _licenseService is already set. Each
        /// setting overrides its default only when it is positive, so zero or negative values fall
        /// back to the default.
        /// </summary>
        public void EnsureInitialized()
        {
            if (_licenseService != null)
            {
                return;
            }

            uint watchDogInterval = _licenseSetting != null && _licenseSetting.WatchDogInterval > 0
                ? (uint)_licenseSetting.WatchDogInterval
                : _watchDogIntervalDefault;

            // Setting values are in minutes, so PanicHeartbeat 5 becomes 300 seconds; the default
            // of 60 is already in seconds.
            int panicHeartbeat = _licenseSetting != null && _licenseSetting.PanicHeartbeat > 0
                ? _licenseSetting.PanicHeartbeat * 60 // Convert minutes to seconds
                : _panicHeartbeatDefault;

            int graceHeartbeat = _licenseSetting != null && _licenseSetting.GraceHeartbeat > 0
                ? _licenseSetting.GraceHeartbeat * 60 // Convert minutes to seconds
                : _graceHeartbeatDefault;

            // GracePeriod from settings is used unchanged as minutes; the default gives 336 * 60 =
            // 20160.
            double gracePeriodMinutes = _licenseSetting != null && _licenseSetting.GracePeriod > 0
                ? _licenseSetting.GracePeriod // Already in minutes
                : _gracePeriodHoursDefault * 60; // Convert hours to minutes

            var grace = new GraceConfiguration
            {
                WatchDogInterval = watchDogInterval,
                PanicHeartbeat = panicHeartbeat,
                GraceHeartbeat = graceHeartbeat,
                GracePeriodMinutes = gracePeriodMinutes,
                ProductCode = Constants.ProductCode,
                AppCode = "rmhcc"
            };

            var adapter = new MeldadexLicenseAdapter();

            // The bool decides whether the message is also written as an event for this store;
            // logging failures are swallowed so they cannot break licensing.
            Action<string, bool> logInfo = (m, p) =>
            {
                try { MELDEZOLogger.Instance.Info(m); if (p) MELDEZOLogger.Instance.Event(_storeId, "0", m); } catch { }
            };

            Action<string, bool> logError = (m, p) =>
            {
                try { MELDEZOLogger.Instance.Error(m); if (p) MELDEZOLogger.Instance.Event(_storeId, "0", m); } catch { }
            };

            Action<string, string, NotificationLevel> notify = (message, caption, level) =>
            {
                try
                {
                    MessageBoxImage icon = level == NotificationLevel.Error ? MessageBoxImage.Error : level == NotificationLevel.Warning ? MessageBoxImage.Warning : MessageBoxImage.Information;
                    Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, caption, MessageBoxButton.OK, icon));
                }
                catch { }
            };

            // Runs the action on the UI thread when an Application exists, otherwise directly on
            // the caller's thread.
            Action<Action> dispatch = action =>
            {
                try { if (Application.Current != null) Application.Current.Dispatcher.Invoke(action); else action(); }
                catch { }
            };

            // Before _allowShutdown is set, an exit request only marks the startup grace as
            // expired. Afterwards it asks the Application to shut down with the code, and falls
            // back to Environment.Exit if that throws.
            Action<int> exitApp = code =>
            {
                if (!_allowShutdown) { _startupGraceExpired = true; return; }
                try { Application.Current?.Dispatcher.Invoke(() => Application.Current?.Shutdown(code)); } catch { try { Environment.Exit(code); } catch { } }
            };

            _licenseService = new MeldadexLicenseService(adapter, _messages, logInfo, logError, notify, dispatch, exitApp);

            // Keys from settings are used only when they are non-blank; otherwise the built-in
            // constants apply.
            var apiKey = _licenseSetting != null && !string.IsNullOrWhiteSpace(_licenseSetting.ApiKey) ? _licenseSetting.ApiKey : Constants.ApiKey;
            var sharedKey = _licenseSetting != null && !string.IsNullOrWhiteSpace(_licenseSetting.SharedKey) ? _licenseSetting.SharedKey : Constants.SharedKey;
            var instanceName = "Global\\MELDEZOStoreAssistant";
            var secondaryInstance = string.Empty;
            _licenseService.Initialize(apiKey, sharedKey, Constants.ProductCode, instanceName, grace.AppCode, secondaryInstance, grace);

            // The connectivity check runs in the background without being awaited and reports
            // through the wrapped status callback, so statuses and popups can arrive from a worker
            // thread.
            _ = Task.Run(() => _licenseService.StartupConnectivity(_updateStatus));
            _allowShutdown = true;
        }

        /// <summary>
        /// Returns false if setup failed, if an exit was requested during setup, or if validation
        /// throws. After a first failure the licence dialog is shown, at most once across both
        /// attempts. Validation then runs again with a no-op dialog callback, so the result
        /// reflects whatever the dialog changed.
        /// </summary>
        public bool ValidateLicense()
        {
            if (_licenseService == null)
            {
                EnsureInitialized();
            }

            if (_licenseService == null)
            {
                return false;
            }

            if (_startupGraceExpired)
            {
                return false;
            }

            try
            {
                bool dialogShown = false;
                Action showDialogOnce = () =>
                {
                    if (dialogShown) return;
                    dialogShown = true;
                    _showLicenseDialog();
                };

                var ok = _licenseService.ValidateLicense(showDialogOnce, s => _updateStatus(s));

                if (!ok)
                {
                    var adapter = new MeldadexLicenseAdapter();
                    adapter.HasLocalLicense();
                    showDialogOnce();

                    ok = _licenseService.ValidateLicense(() => { }, s => _updateStatus(s));
                }

                return ok;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing before initialization, and any exception is swallowed, so it can be called
        /// on any exit path.
        /// </summary>
        public void UpdateGraceOnExitSafe()
        {
            try { _licenseService?.UpdateGraceOnExitSafe(); } catch { }
        }
    }

    /// <summary>
    /// Supplies the licence service's texts by reading the localized resource strings on every
    /// access.
    /// </summary>
    internal class LicenseMessages : ILicenseMessages
    {
        public string CannotStartOfflineGraceNotInitialized => MELDADEX.Central.Communication.Resources.Strings.License_Cannot_Start_Offline_Grace_Not_Initialized;
        public string CannotStartOfflineGraceExpired => MELDADEX.Central.Communication.Resources.Strings.License_Cannot_Start_Offline_Grace_Expired;
        public string CannotRestoreInternetAfterGrace => MELDADEX.Central.Communication.Resources.Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg;
        public string LicenseMessageTitle => MELDADEX.Central.Communication.Resources.Strings.License_Message_Title;
        public string ExceededMaxSimultaneousUser => MELDADEX.Central.Communication.Resources.Strings.License_Exceeded_The_Max_Simultaneous_User;

        /// <summary>
        /// Negative time becomes 0 hours; otherwise hours are rounded up, so 1.5 hours reads as 2
        /// and 0.1 hours as 1.
        /// </summary>
        public string FormatCannotRestoreInternetInGrace(TimeSpan remaining)
        {
            int hours = remaining < TimeSpan.Zero ? 0 : (int)Math.Ceiling(remaining.TotalHours);
            return string.Format(MELDADEX.Central.Communication.Resources.Strings.License_Cannot_Restore_Internet_In_Grace_Period_Msg, hours);
        }

        public string FormatGracePeriodStartedPopup(string timeDisplay)
        {
            return string.Format(MELDADEX.Central.Communication.Resources.Strings.License_Grace_Period_Started_Popup, timeDisplay);
        }
    }
}
