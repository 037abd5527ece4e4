/*
 * Shows the locally stored license's details and runs activation and deactivation, and both end by
 * shutting the application down when they succeed. Each display property reads the license again
 * through this.License on every get, so nothing is cached here. UpdateLicenseInfo raises change
 * notifications so that bindings pull those values again. The deactivate command re-reads
 * IsActiveLicense to confirm the license is gone before it shuts down.
 */
using LicenseSpring;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.UI;
using System;
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantLicenseViewModel2 : MELDEZOAssistantViewModelBase, IRMHCAssistantLicenseViewModel2
    {
        private UICommand _activateCommand;
        private UICommand _deactivateCommand;
        private string _licenseKey;

        public MELDEZOAssistantLicenseViewModel2() : base() { }

        /// <summary>
        /// Hides the base member with new, so only code and bindings that see this type get this
        /// check. It is false when there is no license manager. Offline, it only asks whether a
        /// local license exists. Online, it counts as active when GetLicense returns a license
        /// whose IsValid call finishes without throwing.
        /// </summary>
        public new bool IsActiveLicense
        {
            get
            {
                var activeLicense = false;
                var licenseManager = this.License.GetLicenseManager();
                if (licenseManager != null)
                {
                    if (!licenseManager.IsOnline())
                    {
                        activeLicense = this.License.GetLocalLicense() != null;
                    }
                    else
                    {
                        var license = this.License.GetLicense();
                        if (license != null)
                        {
                            // An exception of any type from the validity check marks the license
                            // inactive instead of reaching the caller.
                            try
                            {
                                license.IsValid();
                                activeLicense = true;
                            }
                            catch (Exception)
                            {
                                activeLicense = false;
                            }
                        }
                        else
                        {
                            activeLicense = false;
                        }
                    }
                }

                return activeLicense;
            }
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                _licenseKey = value;
                OnPropertyChanged(nameof(LicenseKey));
            }
        }

        /// <summary>
        /// Reads Full only for a perpetual license that is not a trial. Any other type, or a
        /// perpetual trial, reads Trial, and no local license gives an empty string. ValidityPeriod
        /// compares against the literal Full, so the two strings must stay in step.
        /// </summary>
        public string LicenseType
        {
            get
            {
                var licenseType = "";
                var license = this.License.GetLocalLicense();
                if (license != null)
                {
                    if (license.Type() == global::LicenseSpring.LicenseType.Perpetual && !license.IsTrial())
                    {
                        licenseType = "Full";
                    }
                    else
                    {
                        licenseType = "Trial";
                    }
                }

                return licenseType;
            }
        }

        public string DaysRemaining => this.License.GetLocalLicense()?.DaysRemaining().ToString() ?? string.Empty;

        public string ValidityPeriod
        {
            get
            {
                // A full license has no expiry, so Never replaces the date. Otherwise the date is
                // shown day first, as a two-digit day, a two-digit month and a four-digit year.
                if (this.LicenseType == "Full") return "Never";
                return this.License.GetLocalLicense()?.ValidityPeriod().ToString("dd/MM/yyyy") ?? string.Empty;
            }
        }

        public string EmailID
        {
            get
            {
                var license = this.License.GetLocalLicense();
                return license != null ? license.Owner().Email : string.Empty;
            }
        }

        public string Status => this.License.GetLocalLicense()?.Status().ToString() ?? string.Empty;

        public string ProductName
        {
            get
            {
                var license = this.License.GetLocalLicense();
                // If a license exists but returns no product details, the result is null, not an
                // empty string.
                return license != null ? license.GetProductDetails()?.ProductName : string.Empty;
            }
        }

        /// <summary>
        /// Host name and local IP come from the license configuration, not from the local license,
        /// and a missing configuration yields null.
        /// </summary>
        public string HostName => this.License.GetConfiguration()?.Hostname;

        public string IPAddress => this.License.GetConfiguration()?.LocalIp;

        public UICommand ActivateCommand
        {
            get
            {
                if (_activateCommand == null)
                {
                    _activateCommand = new UICommand(Execute_ActivateLicense);
                }

                return _activateCommand;
            }
        }

        public UICommand DeactivateCommand
        {
            get
            {
                if (_deactivateCommand == null)
                    _deactivateCommand = new UICommand(Execute_DeactivateLicense);
                return _deactivateCommand;
            }
        }

        /// <summary>
        /// Activate returns a string that is null or empty on success. Any other value only shows
        /// the failure message and leaves the application running. After success the local license
        /// is checked, and the application always shuts down, whether or not the check threw.
        /// </summary>
        private void Execute_ActivateLicense(object obj)
        {
            var isSuccessful = this.License.Activate(_licenseKey);
            var message = "";
            if (string.IsNullOrEmpty(isSuccessful))
            {
                try
                {
                    // A floating license that has reached its simultaneous-user limit gets its own
                    // localized message, and any other exception shows its own Message. If nothing
                    // throws, message stays empty, which selects the success text.
                    this.License.GetLocalLicense().Check();
                }
                catch (Exception e)
                {
                    if (e is MaxFloatingReachedException)
                    {
                        message = Strings.License_Exceeded_The_Max_Simultaneous_User;
                    }
                    else
                    {
                        message = e.Message;
                    }
                }
                if (string.IsNullOrEmpty(message))
                {
                    MessageBox.Show(Strings.License_Activated_Successfully, Strings.License_Message_Title);
                }
                else
                {
                    MessageBox.Show(message, Strings.License_Message_Title);
                }

                Application.Current.Shutdown();
            }
            else
            {
                MessageBox.Show(Strings.Failed_Activate_License, Strings.License_Message_Title);
            }
        }

        /// <summary>
        /// Acts only after the user answers Yes. Success needs an empty result from Deactivate and
        /// also IsActiveLicense reading false when evaluated again. If either fails, the failure
        /// message is shown and the application stays open.
        /// </summary>
        private void Execute_DeactivateLicense(object obj)
        {
            var msgResult = MessageBox.Show(Strings.License_Ask_For_Deactivate, Strings.License_Message_Title, MessageBoxButton.YesNo);
            if (msgResult == MessageBoxResult.Yes)
            {
                var isSuccessful = this.License.Deactivate();
                if (string.IsNullOrEmpty(isSuccessful) && !IsActiveLicense)
                {
                    // Subscribers on EventAggregator are told before the license is released and
                    // the application shuts down. Release(false) runs only when GetLicense still
                    // returns a license.
                    EventAggregator.Publish(new EventArgs());
                    this.License.GetLicense()?.Release(false);
                    Application.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show(Strings.Failed_Deactivate_License, Strings.License_Message_Title);
                }
            }
        }

        /// <summary>
        /// Raises a change notification for each displayed license value, so bound controls call
        /// the getters again and show the current license state.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            OnPropertyChanged(nameof(IsActiveLicense));
            OnPropertyChanged(nameof(LicenseType));
            OnPropertyChanged(nameof(DaysRemaining));
            OnPropertyChanged(nameof(ValidityPeriod));
            OnPropertyChanged(nameof(EmailID));
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(ProductName));
            OnPropertyChanged(nameof(HostName));
            OnPropertyChanged("ExtIPAddress");
            OnPropertyChanged(nameof(IPAddress));
        }

        /// <summary>
        /// Runs after the base class has attached its handlers, so the view starts out showing the
        /// current license.
        /// </summary>
        protected override void OnAddEventHandlers()
        {
            base.OnAddEventHandlers();
            UpdateLicenseInfo();
        }
    }
}
