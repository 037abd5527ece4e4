/*
 * Sets up the LicenseSpring license manager from the values in the init argument and wraps its
 * activate, deactivate and license-query calls. Initialization first claims a machine-wide mutex
 * name to get an instance number, so each concurrently running instance keeps its license file in
 * its own subfolder. Every public method reaches the manager through LicenseManager.GetInstance(),
 * so they all act on the one manager set up during initialization. Failures are logged through
 * HandleException and turned into an error message or a null result instead of being thrown.
 */
using System;
using System.IO;
using System.Reflection;
using LicenseSpring;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.License.LicenseSpring.Helpers;
using MELDADEX.Framework.Logger;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Provides an abstract base implementation for components that require license management
    /// functionality, including initialization, activation, deactivation and license retrieval.
    /// </summary>
    public abstract class MELDADEXLicenseSpringBase<TArg> : MELDADEXLicenseBase<TArg>, IRMHLicenseSpring where TArg : MELDADEXLicenseSpringInitArgument
    {
        private LicenseSpring.Configuration configuration;

        /// <summary>
        /// These settings are read from the init argument on every access, cast to the
        /// LicenseSpring argument type, so they only hold values once initialization has supplied
        /// that argument.
        /// </summary>
        public string ApiKey => ((MELDADEXLicenseSpringInitArgument)this.InitArgument).ApiKey;

        public string SharedKey => ((MELDADEXLicenseSpringInitArgument)this.InitArgument).SharedKey;

        public string ProductCode => ((MELDADEXLicenseSpringInitArgument)this.InitArgument).ProductCode;

        public string LicenseFilePath => ((MELDADEXLicenseSpringInitArgument)this.InitArgument).LicenseFilePath;

        public string MutexName => ((MELDADEXLicenseSpringInitArgument)this.InitArgument).MutexName;

        /// <summary>
        /// May be null, in which case HandleException drops errors without logging them.
        /// </summary>
        protected IRMHLogger Logger => ((MELDADEXInitArgument)this.InitArgument).Logger;

        protected override void OnInitialize(TArg argument)
        {
            base.OnInitialize(argument);

            // LicenseSpring setup runs after the base initialization and takes all of its settings
            // through InitArgument.
            this.InitializeLicenseSpring();
        }

        protected virtual void InitializeLicenseSpring()
        {
            try
            {
                // Example: with MutexName "App" and mutexes "App" and "App_1" already held by
                // other processes, this returns 2 and InstanceName becomes "2". An empty MutexName
                // or a free base name returns 0, and InstanceName is left unchanged.
                int instanceNumberUsingMutexName = MutexHelper.GetInstanceNumberUsingMutexName(this.MutexName);

                if (instanceNumberUsingMutexName != 0)
                {
                    this.InstanceName = instanceNumberUsingMutexName.ToString();
                }

                // The configuration is kept in a field so GetConfiguration can return it; it stays
                // null if an exception is thrown before this line.
                this.configuration = this.CreateConfiguration(this.InstanceName);
                LicenseManager.GetInstance().Initialize(this.configuration, (ILicenseStorage)null);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so initialization does not fail. If Initialize
                // was not reached, the Get methods below see an uninitialized manager and return
                // null.
                this.HandleException(ex);
            }
        }

        protected virtual void HandleException(Exception ex)
        {
            this.Logger?.Error(ex.Message);
        }

        private LicenseSpring.Configuration CreateConfiguration(string? instance = null)
        {
            // The application name and version come from the assembly that holds this class, not
            // from the entry assembly of the running program.
            return new LicenseSpring.Configuration(this.ApiKey, this.SharedKey, this.ProductCode, Assembly.GetExecutingAssembly().GetName().Name.ToString(), Assembly.GetExecutingAssembly().GetName().Version.ToString(), this.CreateExtendedOptions(instance));
        }

        private ExtendedOptions CreateExtendedOptions(string? instance = null)
        {
            ExtendedOptions extendedOptions = new ExtendedOptions();

            string licenseFilePath = this.LicenseFilePath;

            // Example: LicenseFilePath "C:\Lic" with instance "2" gives "C:\Lic\2"; with no
            // instance name the base path is used as it is.
            if (!string.IsNullOrEmpty(instance))
            {
                licenseFilePath = Path.Combine(licenseFilePath, instance);
            }

            extendedOptions.LicenseFilePath = licenseFilePath;

            // HardwareID is only overridden when there is no instance name.
            if (string.IsNullOrEmpty(instance))
            {
                extendedOptions.HardwareID = "";
            }

            extendedOptions.CollectNetworkInfo = true;
            extendedOptions.DeviceIdAlgorithm = DeviceIDAlgorithm.Gen1;
            extendedOptions.EnableLogging = true;
            return extendedOptions;
        }

        /// <summary>
        /// Returns an empty string on success and the exception message on failure, so callers test
        /// the result for emptiness instead of catching exceptions.
        /// </summary>
        public override string Activate(string key)
        {
            string errorMessage = "";

            try
            {
                LicenseManager.GetInstance().ActivateLicense(LicenseID.FromKey(key));
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

                this.HandleException(ex);
            }

            return errorMessage;
        }

        public override string Deactivate()
        {
            try
            {
                // Follows the same contract as Activate: an empty string on success, otherwise the
                // message of the exception that was logged.
                LicenseManager.GetInstance().CurrentLicense().Deactivate(false);
                return string.Empty;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return ex.Message.ToString();
            }
        }

        public ILicense? GetLicense()
        {
            ILicenseManager? instance = LicenseManager.GetInstance();
            // Returns null rather than throwing when InitializeLicenseSpring did not complete.
            if (instance == null || !instance.IsInitialized())
            {
                return null;
            }

            ILicense? license = null;
            try
            {
                license = instance.CurrentLicense();

                if(license == null)
                {
                    return null;
                }

                try
                {
                    // Validates offline first. Only when the floating license's timeout has
                    // expired does it fall back to Check, which asks the server.
                    license.LocalCheck();
                }
                catch (FloatingTimeoutExpiredException)
                {
                    license.Check();
                }
            }
            catch (Exception)
            {                
                // Any other failure, including one from the online Check, yields null without
                // going through HandleException, unlike GetLocalLicense.
                return null;
            }

            return license;
        }

        /// <summary>
        /// Returns the stored license without running LocalCheck or Check, and logs any exception
        /// before returning null.
        /// </summary>
        public ILicense? GetLocalLicense()
        {
            LicenseSpring.ILicenseManager licenseManager = LicenseSpring.LicenseManager.GetInstance();
            if (licenseManager == null || !licenseManager.IsInitialized())
            {
                return null;
            }

            try
            {
                return licenseManager.CurrentLicense();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);

                return null;
            }
        }

        /// <summary>
        /// Returns null until InitializeLicenseSpring has built the configuration.
        /// </summary>
        public LicenseSpring.Configuration GetConfiguration()
        {
            return this.configuration;
        }

        /// <summary>
        /// Gives callers the manager only once it has been initialized, and null otherwise.
        /// </summary>
        public ILicenseManager? GetLicenseManager()
        {
            LicenseSpring.ILicenseManager instance = LicenseSpring.LicenseManager.GetInstance();

            if (instance == null || !instance.IsInitialized())
            {
                return null;
            }

            return instance;
        }
    }

    /// <summary>
    /// Provides a base implementation for license management functionality, including license retrieval,
    /// validation, and lifecycle management. This class is intended to be extended by specific license
    /// provider implementations that require runtime management of license information and activation state.
    /// </summary>
    public abstract class MELDADEXLicenseSpringBase : MELDADEXLicenseSpringBase<MELDADEXLicenseSpringInitArgument>
    {

    }

}
