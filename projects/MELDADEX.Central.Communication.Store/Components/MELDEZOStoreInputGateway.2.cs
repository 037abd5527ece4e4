/*
 * Runs the store's input gateway. It adds a wire to Central, a handshake with Central and
 * LicenseSpring licensing on top of the base flash gateway. Initialization finds the Central
 * destination, builds the Central wire with a handshake DTO aimed at it, and then sets up the
 * license client. The first-time handshake is done with the hub and then with Central over HTTP; a
 * successful Central reply can update the stored Central model's hub and server URLs. When the
 * service becomes Ready, the license is validated once and a watchdog is started. Watchdog
 * callbacks either log warnings, start a grace-period polling task or stop all services and
 * release the license.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LicenseSpring;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Service.RPC.Models;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreInputGateway : MELDADEXFlashInputGateway
    {
        #region Constructor
        public MELDEZOStoreInputGateway()
        {
        }

        #endregion Constructor

        #region Constants

        /// <summary>
        /// The "Global\" prefix makes the mutex name machine-wide across sessions; it is passed to
        /// the license initialization.
        /// </summary>
        private const string GlobalMutexName = "Global\\MELDEZOStoreInputGateway";

        #endregion Constants

        #region Variables

        /// <summary>
        /// Set only when HandshakeWithCentral returns true. Until then, each FirstTimeHandshake
        /// call retries the Central handshake.
        /// </summary>
        private bool centralHandshaked;
        /// <summary>
        /// Holds the grace-period polling task so that only one runs at a time.
        /// </summary>
        private Task checkInternetTask;
        /// <summary>
        /// Shared by both branches of ValidateLicense, so the watchdog is set up at most once per
        /// gateway instance.
        /// </summary>
        private bool watchDogStarted;
        /// <summary>
        /// Set after the first Ready state, so later Ready transitions do not validate again.
        /// </summary>
        private bool validatedLisence;
        internal MELDADEXFlashOutputWire CentralWire { get; set; }

        #endregion Variables

        #region Override MELDADEXFlashInputGateway

        protected override void OnInitialize(MELDADEXFlashInputGatewayInitArgument argument)
        {
            base.OnInitialize(argument);

            // Flattens the destinations of every output gateway and takes the first one marked as
            // going to Central. Initialization cannot continue without it.
            var centralConfig = argument.HubConfig.OutputGateways.SelectMany(o => o.Destinations).FirstOrDefault(o => o.Destination.IsToCentral);

            if (centralConfig == null)
            {
                throw new Exception("Config error, there are no configuration for Central");
            }

            CentralWire = new MELDADEXFlashOutputWire();
            // The wire's handshake DTO is built here, once. HandshakeWithCentral refreshes its
            // IsStoreActive flag before each send.
            CentralWire.Initialize(new MELDADEXFlashOutputWireInitArgument
            {
                ToServiceConfig = centralConfig,
                InputGatewayUrl = argument.Config.FullUrl,
                Logger = Logger,
                FromServiceConfig = argument.Config,
                OverseaHandshakeDTO = BuildOverseaHandshakeDTO(centralConfig)
            });

            // Runs after the Central wire exists. The license itself is checked later, when the
            // state becomes Ready.
            this.HandleLicenseSpring();            
        }


        private bool ValidateLicense()
        {
            // Either value being null makes the license invalid without any check.
            var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
            var licenseManager = MELDEZOStoreLicense.Instance.GetLicenseManager();
            bool isValid = false;
            if (license != null && licenseManager != null)
            {
                // When the license manager reports it is offline, the license counts as valid
                // without calling Check. Connectivity loss is then left to the watchdog's
                // no-internet handling.
                if (licenseManager.IsOnline(false) == false)
                {
                    isValid = true;
                    if (!watchDogStarted)
                    {
                        watchDogStarted = true;
                        SetWatchdog(license);
                    }
                }
                else
                {
                    //A license restriction is always validated by Check function
                    try
                    {
                        license.Check();
                        isValid = true;
                        if (!watchDogStarted)
                        {
                            watchDogStarted = true;
                            SetWatchdog(license);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        isValid = false;
                    }
                }
            }
            else
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Builds the watchdog settings from the store's license settings, with its interval taken
        /// from WatchDogInterval.
        /// </summary>
        private void SetWatchdog(ILicense license)
        {
            //wd callback is called every time WD interval expires (if a file license is involved callback is called with a message only)
            LicenseWatchdogSettings wdSettings = new LicenseWatchdogSettings(WatchdogAndPanicHeartbeatEvent, (uint)MELDEZOStoreFlashContext.Instance.LicenseSetting.WatchDogInterval);
            wdSettings.RunCallbackOnEveryCheck = true;
            wdSettings.HandleNoInternet = true;
            // PanicHeartbeat times 60, for example 5 gives 300. The same setting drives the grace
            // loop's sleep in milliseconds.
            wdSettings.NoInternetTimeout = (uint)(MELDEZOStoreFlashContext.Instance.LicenseSetting.PanicHeartbeat * 60);
            license.SetupLicenseWatchdog(wdSettings);
        }

        /// <summary>
        /// A null exception means the check passed. Otherwise the action depends on whether the
        /// floating lease has already ended and on the exception type.
        /// </summary>
        private void WatchdogAndPanicHeartbeatEvent(LicenseSpringException ex)
        {
            if (ex == null)
            {
                var license3 = MELDEZOStoreLicense.Instance.GetLocalLicense();
                // Stops services when more floating slots are in use than the license allows, for
                // example 6 in use against 5 slots. The empty status otherwise logs nothing.
                if (license3 != null && license3.FloatingSlotsInUse() > license3.FloatingSlotsCount())
                {
                    StopAllServicesWhenLicenseInvalid(Strings.License_Exceeded_The_Max_Simultaneous_User);
                }
                else
                {
                    UpdateLicenseStastus(string.Empty);
                }
            }
            else
            {
                var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
                DateTime sysDate = DateTime.Now;
                // Once the floating lease has ended, a grace period is possible only while
                // GracePeriod exceeds the license's floating timeout.
                if (sysDate > license.FloatingEndDateTime())
                {
                    if (MELDEZOStoreFlashContext.Instance.LicenseSetting.GracePeriod - license.FloatingTimeout() > 0)
                    {
                        GraceHeartBeatEvent();
                    }
                    else
                    {
                        string msg = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                        StopAllServicesWhenLicenseInvalid(msg);
                    }
                }
                else if (ex is NetworkException || ex is LicenseServerException)
                {
                    TimeSpan remainingTime = license.FloatingEndDateTime().Subtract(sysDate);
                    UpdateLicenseStastus(string.Format(Strings.License_Cannot_Restore_Internet_In_Panic_Mode_Msg, ConvertTimeSpanToString(remainingTime)));
                }
                else
                {
                    // Any other license error stops all services, using the exception's message.
                    StopAllServicesWhenLicenseInvalid(ex.Message);
                }
            }
        }

        private void GraceHeartBeatEvent()
        {
            ILicense license = MELDEZOStoreLicense.Instance.GetLocalLicense();
            // The limit is the last check date plus GracePeriod divided by 60 in hours. For
            // example, a GracePeriod of 120 gives two hours after the last check.
            DateTime limitGracePeriod = license.LastCheckDate().AddHours(MELDEZOStoreFlashContext.Instance.LicenseSetting.GracePeriod / 60);

            if (license != null)
            {
                if (DateTime.Now > limitGracePeriod)
                {
                    string msg = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                    StopAllServicesWhenLicenseInvalid(msg);
                }
                else
                {
                    // A new polling task starts only if none exists or the previous one has
                    // completed. Repeated watchdog callbacks therefore do not stack loops.
                    if (checkInternetTask == null || (checkInternetTask.IsCompleted && checkInternetTask.Status != TaskStatus.Running && checkInternetTask.Status != TaskStatus.WaitingToRun && checkInternetTask.Status != TaskStatus.WaitingForActivation))
                    {
                        checkInternetTask = Task.Factory.StartNew(() =>
                        {
                            var isCheckLicense = true;
                            while (isCheckLicense)
                            {
                                var licenseManager = MELDEZOStoreLicense.Instance.GetLicenseManager();
                                // When the manager is online, one Check is attempted; on success
                                // the status is cleared. In either case the loop is left through
                                // the break.
                                if (licenseManager != null && licenseManager.IsOnline(false) == true)
                                {
                                    try
                                    {
                                        license.Check();
                                        UpdateLicenseStastus(string.Empty);
                                        isCheckLicense = false;
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    break;
                                }
                                TimeSpan remainingTime = limitGracePeriod.Subtract(DateTime.Now);
                                // While time remains, a warning with the remaining time is logged
                                // each round. When time has run out, services are stopped and the
                                // task ends.
                                if (remainingTime.Ticks > 0)
                                {
                                    UpdateLicenseStastus(string.Format(Strings.License_Cannot_Restore_Internet_In_Grace_Period_Msg, ConvertTimeSpanToString(remainingTime)));
                                }
                                else
                                {
                                    string msg = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                                    StopAllServicesWhenLicenseInvalid(msg);
                                    return;
                                }
                                // PanicHeartbeat is multiplied by 60000 to get milliseconds, for
                                // example 5 sleeps 300000 ms, which is five minutes.
                                Thread.Sleep(MELDEZOStoreFlashContext.Instance.LicenseSetting.PanicHeartbeat * 60000);
                            }
                        });
                    }
                }
            }
        }

        private void StopAllServicesWhenLicenseInvalid(string msg)
        {
            StopAllServicesWhenLicenseInvalid(msg, null);
        }

        /// <summary>
        /// Each non-blank text, the message and the exception's message, is logged as an error and
        /// as an event from and to the current destination. Services are then stopped and the local
        /// license, if any, is released.
        /// </summary>
        private void StopAllServicesWhenLicenseInvalid(string msg, Exception exception)
        {
            if (!string.IsNullOrWhiteSpace(msg))
            {
                Logger.Error(msg);
                Logger.Event(MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), msg);
            }
            if (!string.IsNullOrWhiteSpace(exception?.Message))
            {
                Logger.Error(exception?.Message);
                Logger.Event(MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), exception?.Message);
            }
            MELDEZOStoreFlashContext.Instance.StopAllServices();
            MELDEZOStoreLicense.Instance.GetLocalLicense()?.Release(false);
        }

        /// <summary>
        /// An empty or blank message logs nothing. The empty-string calls elsewhere therefore act
        /// as "status is fine".
        /// </summary>
        private void UpdateLicenseStastus(string internetCheckingMessage)
        {
            if (!string.IsNullOrWhiteSpace(internetCheckingMessage))
            {
                Logger.Warn(internetCheckingMessage);
                Logger.Event(MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), internetCheckingMessage);
            }
        }

        /// <summary>
        /// Formats as days:hours:minutes.seconds with two digits each, for example 1 day 2 h 3 min
        /// 4 s gives "01:02:03.04".
        /// </summary>
        private string ConvertTimeSpanToString(TimeSpan timeSpan)
        {
            return timeSpan.Days.ToString("00") + ":" + timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + "." + timeSpan.Seconds.ToString("00");
        }

        protected override void FirstTimeHandshake()
        {
            UpdateState(MELDADEXFlashServiceState.Handshaking, "Waiting for first time handshake");
            if (!HubProxy.IsHandshaked)
            {
                // The hub handshake is sent only while the hub proxy is not yet handshaked.
                HubProxy.Handshake(BuildHandshakeDTO());
            }
            if (!centralHandshaked)
            {
                // Task.Run followed by GetResult blocks this call until the Central HTTP handshake
                // finishes.
                centralHandshaked = Task.Run(async () => await HandshakeWithCentral()).GetAwaiter().GetResult();
            }
            // Ready depends only on the hub handshake, so the service can become Ready, and
            // validate its license, before Central answers.
            if (HubProxy.IsHandshaked && ServiceContext.State != MELDADEXFlashServiceState.Ready)
            {
                UpdateState(MELDADEXFlashServiceState.Ready);
            }
            if (centralHandshaked)
            {
                // The first-time handshake timer is completed only after Central accepted the
                // handshake.
                FirstTimeHandshakeTimer.Complete();
            }
        }

        protected override IRMHHandshakeDataTransferObject BuildHandshakeDTO()
        {
            var result = base.BuildHandshakeDTO();

            // Copies the six base fields shown into the store DTO and adds whether a license is
            // present.
            var dto = new MELDEZOHandshakeDataTransferObject
            {
                FromServiceUrl = result.FromServiceUrl,
                FromServiceID = result.FromServiceID,
                FromServiceName = result.FromServiceName,
                FromDestination = result.FromDestination,
                Destination = result.Destination,
                PackageId = result.PackageId,
                IsStoreActive = MELDEZOStoreLicense.Instance.GetLicense() != null
            };

            return dto;
        }

        protected override IRMHHandshakeDataTransferObject OnDeserializeHandshakeDTO(string content)
        {
            // Handshake content that names the IsStoreActive property is read as a store DTO; all
            // other content goes to the base deserializer.
            if (!string.IsNullOrWhiteSpace(content) && content.Contains(nameof(MELDEZOHandshakeDataTransferObject.IsStoreActive)))
            {
                //check if content contains store information => this is from other store
                return content.DeserializeDTOParam<MELDEZOHandshakeDataTransferObject>();
            }

            //else content is from Central
            return base.OnDeserializeHandshakeDTO(content);
        }



        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            switch (ServiceContext.State)
            {
                case MELDADEXFlashServiceState.Ready:
                    // The flag is set after the first call whatever the validation result, so
                    // validation runs once per instance.
                    if(!validatedLisence)
                    {
                        this.ValidateLicense();
                        validatedLisence = true;
                    }
                    break;
                case MELDADEXFlashServiceState.Uninitialized:
                    // Entering Uninitialized releases the local license, if one exists.
                    MELDEZOStoreLicense.Instance.GetLocalLicense()?.Release(false);
                    break;
            }
        }

        private IRMHHandshakeDataTransferObject BuildOverseaHandshakeDTO(MELDADEXFlashDestinationConfig destinationConfig)
        {
            var dto = BuildHandshakeDTO();
            // The same DTO as for the hub, retargeted to the Central destination's value.
            dto.Destination = (int)destinationConfig.Destination;
            return dto;
        }

        private void HandleLicenseSpring()
        {
            MELDADEXLicenseSpringInitArgument initArgument = new MELDADEXLicenseSpringInitArgument
            {
                ApiKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.ApiKey,
                SharedKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.SharedKey,
                ProductCode = Constants.ProductCode,
                LicenseFilePath = Constants.LicensingAppFolder,
                Logger = MELDEZOLogger.Instance,
                MutexName = GlobalMutexName
            };

            MELDEZOStoreLicense.Instance.Initialize(initArgument);
            var config = MELDEZOStoreLicense.Instance.GetConfiguration();
            if (!string.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
            {
                // With a named instance, the hardware ID gets the name appended, for example "ABC"
                // and "Store2" give "ABC_Store2". Each named instance thus reports its own
                // hardware ID.
                config.ExtendedOptions.HardwareID = config.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
            }
        }
        #endregion Override MELDADEXFlashInputGateway

        #region Implement HandshakeWithCentral

        public async Task<bool> HandshakeWithCentral()
        {
            Logger.Info("Handshake with Central.");
            var dto = CentralWire.OverseaHandshakeDTO;
            try
            {
                if (dto is MELDEZOHandshakeDataTransferObject)
                {
                    (dto as MELDEZOHandshakeDataTransferObject).IsStoreActive = MELDEZOStoreLicense.Instance.GetLicense() != null;
                }
                var url = CentralWire.ToServiceConfig.DestinationUrl.Trim('/') + "/Handshake";
                string hubInputUrl = String.Empty;
                var serviceResult = await ApiConsumerHelper.PostApiAndReturnResult_WithNonCompressContent(url, dto.SerializeDTOParam());
                if (ServiceResults.IsOk(serviceResult) == false)
                {
                    // A Forbidden reply from Central stops all store services. Every failed reply
                    // also logs a warning and an event, and returns false.
                    if (serviceResult != null && serviceResult.StatusResult == HttpStatusCode.Forbidden)
                    {
                        MELDEZOStoreFlashContext.Instance.StopAllServices();
                    }
                    var exception = "Handshake with Central Failed - " + serviceResult?.StatusMessage;
                    Logger.Warn(exception);
                    Logger.Event(dto.FromDestination.ToString(), dto.Destination.ToString(), exception);
                    return false;
                }


                //url ip:port có thể khác với url trong service list
                hubInputUrl = serviceResult.StatusMessage;

                if (!string.IsNullOrWhiteSpace(hubInputUrl))
                {
                    var centralModel = await MELDEZODataManager.Instance.GetMELDADEXCentralModel(true);
                    if (centralModel.IsForceUpdate)
                    {
                        //ưu tiên giá trị trong appsetting
                        hubInputUrl = centralModel.HubURL;
                    }
                    // The Central model is written back only when its hub or server URL differs
                    // from the new values.
                    if (centralModel.HubURL != hubInputUrl || centralModel.ServerURL != CentralWire.ToServiceConfig.DestinationUrl)
                    {
                        centralModel.CentralMode = true;
                        centralModel.HubURL = hubInputUrl;//cập nhật hub address chính xác theo local network
                        centralModel.ServerURL = CentralWire.ToServiceConfig.DestinationUrl;//cập nhật central address localhost or public url
                        await MELDEZODataManager.Instance.SetMELDADEXCentralModel(centralModel);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Exceptions from the post or the Central model update lead here. They are logged
                // without detail and make the method return false.
                var exception = "Handshake with Central Failed!";
                Logger.Warn(exception);
                Logger.Event(dto.FromDestination.ToString(), dto.Destination.ToString(), exception);
            }

            return false;
        }

        #endregion Implement HandshakeWithCentral
    }
}
