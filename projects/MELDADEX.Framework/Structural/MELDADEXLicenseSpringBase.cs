/*
 * Connects the application to the LicenseSpring service. On initialization it takes a copy number
 * from MutexHelper, builds a Configuration whose license folder depends on that number, and hands
 * it to the process-wide LicenseManager singleton. Activate, Deactivate and the getters all use
 * that same singleton, so they depend on initialization having run first; the getters return null
 * while the manager is not initialized. Errors are passed to HandleException, and Activate and
 * Deactivate return the message instead of throwing. Cleanup, reached from ReleaseResources or the
 * finalizer, releases the mutex held by MutexHelper.
 */
using LicenseSpring;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.License.LicenseSpring.Helpers;
using MELDADEX.Framework.Logger;
using System;
using System.IO;
using System.Reflection;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Base class for LicenseSpring license implementations
    /// </summary>
    /// <typeparam name="TArg">The type of initialization argument</typeparam>
    public abstract class MELDADEXLicenseSpringBase<TArg> : MELDADEXLicenseBase<TArg>, IRMHLicenseSpring where TArg : MELDADEXLicenseSpringInitArgument
    {
        #region Private Variables

        /// <summary>
        /// Set by InitializeLicenseSpring and returned as is by GetConfiguration; stays null if
        /// initialization threw before assigning it.
        /// </summary>
        private Configuration configuration;

        #endregion Private Variables

        #region Public Properties

        public string ApiKey => InitArgument.ApiKey;
        public string SharedKey => InitArgument.SharedKey;
        public string ProductCode => InitArgument.ProductCode;
        public string LicenseFilePath => InitArgument.LicenseFilePath;
        public string MutexName => InitArgument.MutexName;
        public int GracePeriod => InitArgument.GracePeriod;

        protected IRMHLogger Logger => InitArgument.Logger;

        #endregion Public Properties

        #region Destructor and Cleanup

        /// <summary>
        /// Runs Cleanup at collection time, so it also runs when ReleaseResources was never called.
        /// </summary>
        ~MELDADEXLicenseSpringBase()
        {
            Cleanup();
        }

        public virtual void Cleanup()
        {
            try
            {
                // MutexHelper keeps a single static mutex for the whole process, so this releases
                // it for every instance of this class, not just this one.
                MutexHelper.ReleaseMutex();
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, because Cleanup also runs on the finalizer
                // thread, where an unhandled exception ends the process.
                Logger?.Error($"Error during license cleanup: {ex.Message}");
            }
        }

        #endregion Destructor and Cleanup

        #region Initialization

        protected override void OnInitialize(TArg argument)
        {
            base.OnInitialize(argument);
            InitializeLicenseSpring();
        }

        protected virtual void InitializeLicenseSpring()
        {
            try
            {
                // The first running copy to claim the named mutex gets 0, later copies get 1, 2
                // and so on; an empty MutexName always gives 0.
                int index = MutexHelper.GetInstanceNumberUsingMutexName(MutexName);
                // For copy 0 InstanceName keeps its current value; for copy 2 it becomes "2",
                // which later names the license subfolder.
                if (index != 0)
                {
                    InstanceName = index.ToString();
                }

                configuration = CreateConfiguration(InstanceName);
                // GetLicense, GetLocalLicense and GetLicenseManager return null until this
                // succeeds.
                LicenseManager.GetInstance().Initialize(configuration);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so initialization finishes without a usable license
                // manager.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Override point for errors from initialization, activation, deactivation and
        /// GetLocalLicense; GetLicense swallows its errors without calling it.
        /// </summary>
        protected virtual void HandleException(Exception ex)
        {
            Logger?.Error(ex.Message);
        }

        #endregion Initialization

        #region Configuration

        private Configuration CreateConfiguration(string instance = null)
        {
            // Name and version come from the executing assembly, which is this library's assembly.
            return new Configuration(
                ApiKey,
                SharedKey,
                ProductCode,
                Assembly.GetExecutingAssembly().GetName().Name.ToString(),
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                CreateExtendedOptions(instance)
            );
        }

        private ExtendedOptions CreateExtendedOptions(string instance = null)
        {
            var extOptions = new ExtendedOptions();
            string licenseFilePath = LicenseFilePath;

            // Example: LicenseFilePath "C:\Lic" and instance "2" give "C:\Lic\2", so each numbered
            // copy keeps its own license file.
            if (!string.IsNullOrEmpty(instance))
            {
                licenseFilePath = Path.Combine(licenseFilePath, instance);
            }

            extOptions.LicenseFilePath = licenseFilePath;

            // Use Network Id only.
            if (string.IsNullOrEmpty(instance))
            {
                // Only a copy with no instance name gets this; numbered copies keep the default
                // HardwareID.
                extOptions.HardwareID = "";
            }

            extOptions.CollectNetworkInfo = true;
            extOptions.DeviceIdAlgorithm = DeviceIDAlgorithm.SHA256;
            extOptions.EnableLogging = true;
            // The cast is unchecked, so a negative GracePeriod wraps, for example -1 becomes
            // 4294967295.
            extOptions.GracePeriod = (uint)GracePeriod;

            return extOptions;
        }

        #endregion Configuration

        #region IRMHLicense Implementation

        public void ReleaseResources()
        {
            Cleanup();
        }

        /// <summary>
        /// Returns an empty string on success and the exception message on failure, so callers test
        /// the result for emptiness.
        /// </summary>
        public override string Activate(string key)
        {
            string message = string.Empty;
            try
            {
                // A failure in either FromKey or ActivateLicense reaches the same catch.
                var licenseId = LicenseID.FromKey(key);
                LicenseManager.GetInstance().ActivateLicense(licenseId);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                HandleException(ex);
            }
            return message;
        }

        public override string Deactivate()
        {
            try
            {
                // A null current license makes license.Deactivate throw NullReferenceException,
                // and the catch then returns its message.
                var license = LicenseManager.GetInstance().CurrentLicense();
                license.Deactivate();
                return string.Empty;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return ex.Message.ToString();
            }
        }

        #endregion IRMHLicense Implementation

        #region IRMHLicenseSpring Implementation

        public ILicense GetLicense()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            // Returns null without calling anything on a manager that is missing or not
            // initialized.
            if (licenseManager == null || !licenseManager.IsInitialized())
            {
                return null;
            }

            ILicense license = null;
            try
            {
                license = licenseManager.CurrentLicense();
                if (license == null)
                {
                    return null;
                }

                try
                {
                    // LocalCheck is tried first; only a FloatingTimeoutExpiredException leads to
                    // Check, and any other failure from either makes the method return null.
                    license.LocalCheck();
                }
                catch (FloatingTimeoutExpiredException)
                {
                    license.Check();
                }
            }
            catch (Exception)
            {
                // Every failure yields null without logging, unlike GetLocalLicense.
                return null;
            }

            return license;
        }

        public ILicense GetLocalLicense()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            if (licenseManager == null || !licenseManager.IsInitialized())
            {
                return null;
            }

            try
            {
                // Returns the stored license without LocalCheck or Check, unlike GetLicense.
                return licenseManager.CurrentLicense();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        public Configuration GetConfiguration()
        {
            return configuration;
        }

        public ILicenseManager GetLicenseManager()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            if (licenseManager == null || !licenseManager.IsInitialized())
            {
                return null;
            }
            return licenseManager;
        }

        #endregion IRMHLicenseSpring Implementation
    }

    /// <summary>
    /// Default implementation of MELDADEXLicenseSpringBase with standard constructor
    /// </summary>
    public abstract class MELDADEXLicenseSpringBase : MELDADEXLicenseSpringBase<MELDADEXLicenseSpringInitArgument>
    {
    }
}
