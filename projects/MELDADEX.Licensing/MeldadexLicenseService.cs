/*
 * The licence engine behind the store assistant's LicenseCoordinator. It reaches the licence system
 * only through an ILicenseAdapter and the user only through the callbacks it is given.
 * A check passes when the adapter is online and the local licence checks Ok; the time of that check
 * is recorded. A transient outcome (offline, or no answer from the server) starts the offline grace
 * period: the application may run for GracePeriodMinutes counted from the last check that passed,
 * as the store service's input gateway counts its grace from the licence's last check date. That
 * time is kept in a file beside the local licence files, so it holds across restarts; it is written
 * when it changes and again on exit. No local licence, no recorded passing check, an expired grace
 * period, or a fatal outcome refuses the licence: validation returns false, and the background
 * check asks the application to exit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace MELDADEX.Licensing
{
    public class MeldadexLicenseService
    {
        private const string GraceFileName = "grace.dat";
        private const int ExitCode = 1;

        private readonly ILicenseAdapter _adapter;
        private readonly ILicenseMessages _messages;
        /// <summary>
        /// The bool asks for the message to be written as an event as well.
        /// </summary>
        private readonly Action<string, bool> _logInfo;
        private readonly Action<string, bool> _logError;
        private readonly Action<string, string, NotificationLevel> _notify;
        private readonly Action<Action> _dispatch;
        private readonly Action<int> _exitApp;
        private readonly object _sync = new object();

        private GraceConfiguration _grace;
        private string _graceFile;
        /// <summary>
        /// UTC time of the last check that passed; null until one is recorded ("grace not initialized").
        /// </summary>
        private DateTime? _lastGoodCheckUtc;
        private bool _inGrace;
        /// <summary>
        /// Set when a refusal has been shown, so the startup validation and the background check do
        /// not show the same refusal twice; cleared by the next check that passes.
        /// </summary>
        private bool _refused;

        public MeldadexLicenseService(ILicenseAdapter adapter, ILicenseMessages messages, Action<string, bool> logInfo, Action<string, bool> logError, Action<string, string, NotificationLevel> notify, Action<Action> dispatch, Action<int> exitApp)
        {
            _adapter = adapter;
            _messages = messages;
            _logInfo = logInfo;
            _logError = logError;
            _notify = notify;
            _dispatch = dispatch;
            _exitApp = exitApp;
        }

        /// <summary>
        /// The licence folder is the one the store's Constants.LicensingAppFolder names
        /// (CommonApplicationData\SelneRia\Licensing\&lt;code&gt;), with a subfolder for a named instance as
        /// MELDADEXLicenseSpringBase keeps one for each numbered copy. The grace file lives there.
        /// An adapter failure is logged; the adapter then stays uninitialized and validation fails.
        /// </summary>
        public void Initialize(string apiKey, string sharedKey, string productCode, string mutexName, string appCode, string instanceName, GraceConfiguration grace)
        {
            _grace = grace;
            var licenseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelneRia", "Licensing", appCode ?? string.Empty, instanceName ?? string.Empty);
            _graceFile = Path.Combine(licenseFolder, GraceFileName);

            try
            {
                _adapter.Initialize(apiKey, sharedKey, productCode, licenseFolder, mutexName, instanceName);
                _adapter.ApplyInstanceNameHardwareIdSuffixIfPresent();
            }
            catch (Exception ex)
            {
                _logError("[LICENSE] Initialize error: " + ex.Message, true);
            }

            lock (_sync)
            {
                _lastGoodCheckUtc = ReadGraceFile();
            }
        }

        /// <summary>
        /// Runs until the licence is refused: checks every WatchDogInterval seconds, every
        /// GraceHeartbeat seconds while the grace period runs. While there is no local licence it only
        /// waits, leaving activation to ValidateLicense and its dialog. A refusal is shown once and the
        /// application is asked to exit; the first round uses the start-up texts.
        /// </summary>
        public void StartupConnectivity(Action<string> updateStatus)
        {
            bool atStartup = true;
            while (_adapter.IsInitialized)
            {
                if (_adapter.HasLocalLicense())
                {
                    var refusal = CheckAndApplyGrace(atStartup, updateStatus);
                    if (refusal != null)
                    {
                        Refuse(refusal);
                        _exitApp(ExitCode);
                        return;
                    }
                    atStartup = false;
                }

                bool inGrace;
                lock (_sync)
                {
                    inGrace = _inGrace;
                }
                Thread.Sleep(TimeSpan.FromSeconds(inGrace ? _grace.GraceHeartbeat : _grace.WatchDogInterval));
            }
        }

        /// <summary>
        /// True when the licence checks Ok, or when it cannot be checked and the grace period still
        /// runs. On false the licence dialog is shown, so the user can activate; the caller validates
        /// again afterwards.
        /// </summary>
        public bool ValidateLicense(Action showLicenseDialog, Action<string> updateStatus)
        {
            if (!_adapter.IsInitialized)
            {
                _logError("[LICENSE] Licence engine is not initialized", false);
                return false;
            }

            if (!_adapter.HasLocalLicense())
            {
                _logError("[LICENSE] No local licence", true);
                showLicenseDialog();
                return false;
            }

            var refusal = CheckAndApplyGrace(true, updateStatus);
            if (refusal == null)
            {
                return true;
            }

            Refuse(refusal);
            showLicenseDialog();
            return false;
        }

        /// <summary>
        /// Time left of the grace period counted from the last passing check (negative once it has
        /// run out); null when no passing check is recorded.
        /// </summary>
        public TimeSpan? GetGracePeriodRemainingTime()
        {
            lock (_sync)
            {
                if (!_lastGoodCheckUtc.HasValue)
                {
                    return null;
                }
                return _lastGoodCheckUtc.Value.AddMinutes(_grace.GracePeriodMinutes) - DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Writes the recorded time of the last passing check to the grace file; never throws.
        /// </summary>
        public void UpdateGraceOnExitSafe()
        {
            try
            {
                lock (_sync)
                {
                    WriteGraceFile();
                }
            }
            catch (Exception ex)
            {
                try { _logError("[LICENSE] UpdateGraceOnExit error: " + ex.Message, false); } catch { }
            }
        }

        /// <summary>
        /// One check with the grace rules applied. Returns null when the licence may be used, else the
        /// text that refuses it. Ok records the check time; Fatal forgets it, so no grace follows a
        /// refusal by the licence system; Transient is judged by the time left.
        /// </summary>
        private string CheckAndApplyGrace(bool atStartup, Action<string> updateStatus)
        {
            LicenseCheckResult result;
            try
            {
                result = _adapter.IsOnline() ? _adapter.CheckLocalLicense() : LicenseCheckResult.Transient("Offline");
            }
            catch (Exception ex)
            {
                result = _adapter.TranslateException(ex);
            }

            if (result.IsOk)
            {
                lock (_sync)
                {
                    _lastGoodCheckUtc = DateTime.UtcNow;
                    _inGrace = false;
                    _refused = false;
                    SaveGraceFile();
                }
                updateStatus(string.Empty);
                return null;
            }

            if (result.IsFatal)
            {
                lock (_sync)
                {
                    _lastGoodCheckUtc = null;
                    _inGrace = false;
                    SaveGraceFile();
                }
                return result.IsFloatingLicense ? _messages.ExceededMaxSimultaneousUser : result.Message;
            }

            var remaining = GetGracePeriodRemainingTime();
            if (!remaining.HasValue)
            {
                return _messages.CannotStartOfflineGraceNotInitialized;
            }
            if (remaining.Value <= TimeSpan.Zero)
            {
                return atStartup ? _messages.CannotStartOfflineGraceExpired : _messages.CannotRestoreInternetAfterGrace;
            }

            bool started;
            lock (_sync)
            {
                started = !_inGrace;
                _inGrace = true;
                _refused = false;
            }
            if (started)
            {
                _logInfo("[LICENSE] Offline grace period started (" + result.Message + "), remaining " + remaining.Value, true);
            }
            updateStatus(_messages.FormatCannotRestoreInternetInGrace(remaining.Value));
            return null;
        }

        /// <summary>
        /// Logs the refusal as an error and event and shows it once.
        /// </summary>
        private void Refuse(string message)
        {
            lock (_sync)
            {
                if (_refused)
                {
                    return;
                }
                _refused = true;
            }
            _logError("[LICENSE] " + message, true);
            _notify(message, _messages.LicenseMessageTitle, NotificationLevel.Error);
        }

        private void SaveGraceFile()
        {
            try
            {
                WriteGraceFile();
            }
            catch (Exception ex)
            {
                _logError("[LICENSE] Grace file write error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// The file holds the UTC time of the last passing check; with none recorded it is deleted.
        /// </summary>
        private void WriteGraceFile()
        {
            if (!_lastGoodCheckUtc.HasValue)
            {
                if (File.Exists(_graceFile)) File.Delete(_graceFile);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_graceFile));
            File.WriteAllText(_graceFile, _lastGoodCheckUtc.Value.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing or unreadable file gives null, the same as no passing check.
        /// </summary>
        private DateTime? ReadGraceFile()
        {
            try
            {
                if (!File.Exists(_graceFile))
                {
                    return null;
                }
                return DateTime.Parse(File.ReadAllText(_graceFile).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
            }
            catch (Exception ex)
            {
                _logError("[LICENSE] Grace file read error: " + ex.Message, false);
                return null;
            }
        }
    }
}
