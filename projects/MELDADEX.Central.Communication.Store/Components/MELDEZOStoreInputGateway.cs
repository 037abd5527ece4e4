/*
 * Acts as the store's input gateway. On initialization it finds the destination marked as Central,
 * builds an output wire to it that carries a handshake DTO, and initializes the LicenseSpring
 * license. The first-time handshake first handshakes the local hub proxy, then posts to Central's
 * Handshake endpoint and stores the hub address Central returns, and opens the service once the
 * hub side is handshaked. The first time the state becomes Ready, the license is validated and a
 * LicenseSpring watchdog is started. The watchdog callback logs panic or grace warnings, runs a
 * background recheck loop during grace, and stops all services and releases the license when
 * limits are exceeded.
 */
using LicenseSpring;
using LicenseSpring.NetworkCredentials;
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.License;
using MELDADEX.Framework.License.LicenseSpring;
using MELDADEX.Framework.License.LicenseSpring.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Store.Components;

public class MELDEZOStoreInputGateway : MELDADEXFlashInputGateway
{
    /// <summary>
    /// Named mutex passed to the license initialization; the output gateway passes its own,
    /// different name.
    /// </summary>
    private const string GlobalMutexName = "Global\\MELDEZOStoreInputGateway";
    /// <summary>
    /// Sent with every Central handshake request; it stays empty until OnInitialize copies it from
    /// the hub config after license setup.
    /// </summary>
    private string storeKey = string.Empty;
    /// <summary>
    /// Set only by a successful Central handshake; once true, later FirstTimeHandshake calls skip
    /// Central and complete the timer.
    /// </summary>
    private bool centralHandshaked = false;
    internal MELDADEXFlashOutputWire CentralWire { get; set; }
    /// <summary>
    /// Background grace-period loop; a new one starts only when none exists or the previous one has
    /// completed.
    /// </summary>
    private Task checkInternetTask = null;
    /// <summary>
    /// Ensures SetWatchdog runs at most once, even if ValidateLicense is called again.
    /// </summary>
    private bool watchDogStarted;
    /// <summary>
    /// Makes OnStateChanged validate the license only the first time the state becomes Ready.
    /// </summary>
    private bool validatedLisence;

    /// <summary>
    /// The Central handshake DTO is built here, before HandleLicenseSpring initializes the license,
    /// and HandshakeWithCentral recomputes its IsStoreActive before each send.
    /// </summary>
    protected override void OnInitialize(MELDADEXFlashInputGatewayInitArgument argument)
    {
        base.OnInitialize(argument);
        // Takes the first destination marked IsToCentral across all output gateways and ignores
        // any further ones; with none, initialization throws.
        var centralConfig = argument.HubConfig.OutputGateways.SelectMany(o => o.Destinations).Where(o => o.Destination.IsToCentral).FirstOrDefault();
        if (centralConfig == null)
        {
            throw new Exception("Config error, there are no configuration for Central");
        }

        //Wires and Proxies
        CentralWire = new MELDADEXFlashOutputWire();
        CentralWire.Initialize(new MELDADEXFlashOutputWireInitArgument
        {
            ToServiceConfig = centralConfig,
            Logger = Logger,
            InputGatewayUrl = argument.Config.FullUrl,
            FromServiceConfig = argument.Config,
            OverseaHandshakeDTO = BuildOverseaHandshakeDTO(centralConfig),
        });

        HandleLicenseSpring();
        storeKey = argument.HubConfig.StoreKey;
    }

    /// <summary>
    /// Returns false only when no local license or manager exists, or when Check throws something
    /// other than NetworkException. Being offline, a successful check and a network failure all
    /// count as valid and start the watchdog, which then does the ongoing enforcement.
    /// </summary>
    private bool ValidateLicense()
    {
        ILicense license = MELDEZOStoreLicense.Instance.GetLocalLicense();
        ILicenseManager licensemanager = MELDEZOStoreLicense.Instance.GetLicenseManager();
        bool hasLicenseVali = false;
        if (license != null && licensemanager != null)
        {
            // IsOnline(false) decides between accepting the local license offline and checking it
            // against the server.
            var rs = licensemanager.IsOnline(false);
            if (!rs)
            {
                hasLicenseVali = true;
                if (!watchDogStarted)
                {
                    watchDogStarted = true;
                    SetWatchdog(license);
                }
            }
            else
            {
                try
                {
                    // Contacts the license server; a network failure is tolerated below, and any
                    // other exception makes the license invalid.
                    license.Check();
                    hasLicenseVali = true;
                    if (!watchDogStarted)
                    {
                        watchDogStarted = true;
                        SetWatchdog(license);
                    }
                }
                catch (NetworkException ex)
                {
                    Logger.Error(ex);
                    hasLicenseVali = true;
                    if (!watchDogStarted)
                    {
                        watchDogStarted = true;
                        SetWatchdog(license);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    hasLicenseVali = false;
                }
            }
        }
        else hasLicenseVali = false;
        return hasLicenseVali;
    }

    /// <summary>
    /// Registers WatchdogAndPanicHeartbeatEvent as the callback, run on every check, with
    /// no-internet handling. NoInternetTimeout is PanicHeartbeat times 60: PanicHeartbeat 5 gives
    /// 300, which is five minutes in seconds, the same five minutes the grace loop sleeps.
    /// </summary>
    private void SetWatchdog(ILicense license)
    {
        var setting = new LicenseWatchdogSettings(WatchdogAndPanicHeartbeatEvent, (uint)MELDEZOStoreFlashContext.Instance.LicenseSetting.WatchDogInterval)
        {
            RunCallbackOnEveryCheck = true,
            HandleNoInternet = true,
            NoInternetTimeout = (uint)(MELDEZOStoreFlashContext.Instance.LicenseSetting.PanicHeartbeat * 60)
        };

        license.SetupLicenseWatchdog(setting);
    }

    /// <summary>
    /// A null exception means the watchdog check passed, and then the only remaining failure is
    /// more floating slots in use than allowed. Otherwise the floating end time decides the
    /// outcome: before it is panic mode with a warning for a network or licence-server error (any
    /// other error stops the services), and after it comes grace or stopping.
    /// </summary>
    private void WatchdogAndPanicHeartbeatEvent(LicenseSpringException ex)
    {
        if (ex == null)
        {
            var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
            // Example: 4 slots in use against a count of 3 stops all services; 3 of 3 passes.
            if (license != null && license.FloatingSlotsInUse() > license.FloatingSlotsCount())
            {
                StopAllServicesWhenLicenseInvalid(Strings.License_Exceeded_The_Max_Simultaneous_User);
            }
            else
            {
                // An empty message logs nothing; this is the healthy path.
                UpdateLicenseStatus(string.Empty);
            }
        }
        else
        {
            var license = MELDEZOStoreLicense.Instance.GetLocalLicense();

            var now = DateTime.Now;

            if (now > license.FloatingEndDateTime())
            {
                // GracePeriod minus FloatingTimeout: 120 and 60 leaves 60, so grace starts; 60 and
                // 60 leaves 0, and services stop.
                if (MELDEZOStoreFlashContext.Instance.LicenseSetting.GracePeriod - license.FloatingTimeout() > 0)
                {
                    GraceHeartBeatEvent();
                }
                else
                {
                    var internetCheckingMessage = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                    StopAllServicesWhenLicenseInvalid(internetCheckingMessage);
                }
            }
            else if (ex is NetworkException || ex is LicenseServerException)
            {
                // Still before the floating end: an end of 10:30 with now at 10:10 leaves 20
                // minutes, logged as 00:00:20.00.
                var remainingTime = license.FloatingEndDateTime() - now;
                UpdateLicenseStatus(string.Format(Strings.License_Cannot_Restore_Internet_In_Panic_Mode_Msg, ConvertTimeSpanToString(remainingTime)));
            }
            else
            {
                // Neither a network nor a licence-server error: the licence itself is refused.
                StopAllServicesWhenLicenseInvalid(ex.Message);
            }
        }
    }

    /// <summary>
    /// Grace ends GracePeriod minutes after the license's last check, so last check 09:00 with
    /// GracePeriod 90 gives AddHours(1.5), a limit of 10:30. Past the limit services stop;
    /// otherwise a background loop polls for connectivity every PanicHeartbeat minutes.
    /// </summary>
    private void GraceHeartBeatEvent()
    {
        var license = MELDEZOStoreLicense.Instance.GetLocalLicense();
        var limitGracePeriod = license.LastCheckDate().AddHours(MELDEZOStoreFlashContext.Instance.LicenseSetting.GracePeriod / 60);

        if (license != null)
        {
            if (DateTime.Now > limitGracePeriod)
            {
                var internetCheckingMessage = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                StopAllServicesWhenLicenseInvalid(internetCheckingMessage);
            }
            else
            {
                // Starts a loop only when no earlier one exists or it has finished, so repeated
                // watchdog callbacks do not stack loops.
                if (checkInternetTask == null ||
                    (checkInternetTask.IsCompleted && checkInternetTask.Status != TaskStatus.Running && checkInternetTask.Status != TaskStatus.WaitingToRun && checkInternetTask.Status != TaskStatus.WaitingForActivation))
                    checkInternetTask = Task.Factory.StartNew(() =>
                    {
                        bool checkInternet = true;
                        while (checkInternet)
                        {
                            var licensemanager = MELDEZOStoreLicense.Instance.GetLicenseManager();
                            // Once online, one Check is attempted and the loop ends either way; a
                            // success logs an empty status, and a thrown exception is swallowed.
                            if (licensemanager != null && licensemanager.IsOnline(false))
                            {
                                try
                                {
                                    license.Check();
                                    UpdateLicenseStatus(string.Empty);
                                    checkInternet = false;
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            }
                            else
                            {
                                // Still offline: warns with the grace time left, or stops all
                                // services once the limit has passed.
                                var remainingTime = limitGracePeriod - DateTime.Now;
                                if (remainingTime.Ticks > 0)
                                {
                                    UpdateLicenseStatus(string.Format(Strings.License_Cannot_Restore_Internet_In_Grace_Period_Msg, ConvertTimeSpanToString(remainingTime)));
                                }
                                else
                                {
                                    var internetCheckingMessage = string.Format(Strings.License_Cannot_Restore_Internet_After_Grace_Period_Msg);
                                    StopAllServicesWhenLicenseInvalid(internetCheckingMessage);
                                    break;
                                }
                            }
                            // PanicHeartbeat counts minutes here: 5 sleeps 300000 ms.
                            Thread.Sleep(MELDEZOStoreFlashContext.Instance.LicenseSetting.PanicHeartbeat * 60 * 1000);
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Overload for messages that come without an exception.
    /// </summary>
    private void StopAllServicesWhenLicenseInvalid(string msg)
    {
        StopAllServicesWhenLicenseInvalid(msg, null);
    }

    /// <summary>
    /// Logs the message and the exception message as errors and events when present. It then always
    /// stops all services and calls Release(false) on the local license, even when both texts are
    /// empty.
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
    /// Only logs: a non-empty message becomes a warning plus an event, and an empty one does
    /// nothing, which marks a healthy status.
    /// </summary>
    private void UpdateLicenseStatus(string internetCheckingMessage)
    {
        if (!string.IsNullOrWhiteSpace(internetCheckingMessage))
        {
            Logger.Warn(internetCheckingMessage);
            Logger.Event(MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), MELDEZOStoreFlashContext.Instance.CurrentDestination.ToString(), internetCheckingMessage);
        }
    }

    /// <summary>
    /// Formats as days:hours:minutes.seconds, two digits each, so 1 day 2 h 3 min 4 s gives
    /// 01:02:03.04; both callers pass only non-negative spans.
    /// </summary>
    private string ConvertTimeSpanToString(TimeSpan timeSpan)
    {
        return timeSpan.Days.ToString("00") + ":" + timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + "." + timeSpan.Seconds.ToString("00");
    }

    /// <summary>
    /// Each step is guarded, so a repeated call redoes only what has not yet succeeded. The Central
    /// handshake runs on a pool thread while this method blocks for its result. The state opens
    /// once the hub proxy is handshaked, whatever Central answered, but FirstTimeHandshakeTimer
    /// completes only after Central accepts.
    /// </summary>
    protected override void FirstTimeHandshake()
    {
        UpdateState(MELDADEXFlashServiceState.PendingForHandshake, "Waiting for first time handshake");

        //Hub Input Handshake
        if (!HubProxy.IsHandshaked)
        {
            HubProxy.Handshake(BuildHandshakeDTO());
        }

        //Central handshake
        if (!centralHandshaked)
            centralHandshaked = Task.Run(async () =>
            {
                return await HandshakeWithCentral();
            }).GetAwaiter().GetResult();


        // If everything complete check the license
        if (HubProxy.IsHandshaked &&
            ServiceContext.State != MELDADEXFlashServiceState.Ready)
        {
            UpdateState(MELDADEXFlashServiceState.Ready);
        }

        //Release signal
        if (centralHandshaked) FirstTimeHandshakeTimer.Complete();
    }

    /// <summary>
    /// Copies the base DTO's fields into an MELDEZOHandshakeDataTransferObject and adds IsStoreActive,
    /// which is true when a local license is present.
    /// </summary>
    protected override IRMHHandshakeDataTransferObject BuildHandshakeDTO()
    {
        var dto = base.BuildHandshakeDTO();
        var rs = new MELDEZOHandshakeDataTransferObject
        {
            FromServiceUrl = dto.FromServiceUrl,
            FromServiceID = dto.FromServiceID,
            FromServiceName = dto.FromServiceName,
            FromDestination = dto.FromDestination,
            Destination = dto.Destination,
            PackageId = dto.PackageId,
            IsStoreActive = MELDEZOStoreLicense.Instance.GetLocalLicense() != null,
        };
        return rs;
    }

    /// <summary>
    /// Picks the derived DTO type when the raw text contains IsStoreActive anywhere (a plain
    /// substring match) and otherwise falls back to the base parser.
    /// </summary>
    protected override IRMHHandshakeDataTransferObject OnDeserializeHandshakeDTO(string content)
    {
        if (!string.IsNullOrWhiteSpace(content) && content.Contains("IsStoreActive"))
        {
            return content.DeserializeDTOParam<MELDEZOHandshakeDataTransferObject>();
        }
        else
            return base.OnDeserializeHandshakeDTO(content);
    }

    /// <summary>
    /// Ready triggers license validation once per gateway lifetime; Stopped releases the local
    /// license with Release(false).
    /// </summary>
    protected override void OnStateChanged()
    {
        base.OnStateChanged();
        switch (ServiceContext.State)
        {
            case MELDADEXFlashServiceState.PendingForHandshake:
                break;
            case MELDADEXFlashServiceState.Ready:
                if (!validatedLisence)
                {
                    ValidateLicense();
                    validatedLisence = true;
                }
                break;
            case MELDADEXFlashServiceState.Stopped:
                MELDEZOStoreLicense.Instance.GetLocalLicense()?.Release(false);
                break;
        }
    }

    /// <summary>
    /// Reuses BuildHandshakeDTO but sets its Destination to the given one, here Central's.
    /// </summary>
    private IRMHHandshakeDataTransferObject BuildOverseaHandshakeDTO(MELDADEXFlashDestinationConfig destinationConfig)
    {
        var dto = BuildHandshakeDTO();
        dto.Destination = (int)destinationConfig.Destination;
        return dto;
    }

    #region License
    /// <summary>
    /// Initializes the shared MELDEZOStoreLicense with the setting keys, the product code, the license
    /// folder and this gateway's mutex. With an instance name, the hardware ID gets that name as a
    /// suffix, so ABC with Store2 becomes ABC_Store2 and instances on one machine present different
    /// IDs.
    /// </summary>
    private void HandleLicenseSpring()
    {
        var argument = new MELDADEXLicenseSpringInitArgument()
        {
            ApiKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.ApiKey,
            SharedKey = MELDEZOStoreFlashContext.Instance.LicenseSetting.SharedKey,
            ProductCode = Constants.ProductCode,
            LicenseFilePath = Constants.LicensingAppFolder,
            MutexName = GlobalMutexName,
            Logger = MELDEZOLogger.Instance,
        };
        MELDEZOStoreLicense.Instance.Initialize(argument);

        var configuration = MELDEZOStoreLicense.Instance.GetConfiguration();

        if (!string.IsNullOrEmpty(MELDEZOStoreLicense.Instance.InstanceName))
        {
            configuration.ExtendedOptions.HardwareID = configuration.HardwareID + "_" + MELDEZOStoreLicense.Instance.InstanceName;
        }
    }

    private bool IsUIOpen()
    {
        return MutexHelper.GetInstanceNumberUsingMutexName("Global\\MELDEZOStoreAssistant") != 0;
    }

    #endregion

    #region Handshake
    public async Task<bool> HandshakeWithCentral()
    {
        Logger.Info("Handshake with Central.");
        var dto = CentralWire.OverseaHandshakeDTO;
        try
        {
            // Refreshed on every call because the DTO was built before the license was
            // initialized.
            if (dto is MELDEZOHandshakeDataTransferObject)
            {
                (dto as MELDEZOHandshakeDataTransferObject).IsStoreActive = MELDEZOStoreLicense.Instance.GetLocalLicense() != null;
            }

            //Prepare Url
            var handshakeUrl = CentralWire.ToServiceConfig.DestinationUrl.Trim('/') + "/Handshake";
            var hubInputUrl = string.Empty;

            var result = await ApiConsumerHelper.PostApiAndReturnResult_WithNonCompressContent(handshakeUrl, dto.SerializeDTOParam(), Configuration.CurrentDestination.StoreID, storeKey);

            if (!ServiceResults.IsOk(result))
            {
                if (result != null && result.StatusResult == HttpStatusCode.Forbidden)
                {
                    MELDEZOStoreFlashContext.Instance.StopAllServices();
                }

                var msg = "Handshake with Central Failed - " + result?.StatusMessage;
                Logger.Warn(msg);
                Logger.Event(dto.FromDestination.ToString(), dto.Destination.ToString(), msg);
                return false;
            }

            hubInputUrl = result.StatusMessage;

            //Compare addresses
            if (!string.IsNullOrWhiteSpace(hubInputUrl))
            {
                var existingCentralModel = await MELDEZODataManager.Instance.GetMELDADEXCentralModel(true);

                // Force-update keeps the stored hub URL instead of Central's, so then only a
                // changed server URL can trigger the save.
                if (existingCentralModel.IsForceUpdate)
                {
                    hubInputUrl = existingCentralModel.HubURL;
                }

                if (existingCentralModel.HubURL != hubInputUrl || existingCentralModel.ServerURL != CentralWire.ToServiceConfig.DestinationUrl)
                {
                    // Saving also switches CentralMode on.
                    existingCentralModel.CentralMode = true;
                    existingCentralModel.HubURL = hubInputUrl;
                    existingCentralModel.ServerURL = CentralWire.ToServiceConfig.DestinationUrl;
                    await MELDEZODataManager.Instance.SetMELDADEXCentralModel(existingCentralModel);
                };
            }
            return true;
        }
        catch (Exception ex)
        {
            var msg = "Handshake with Central Failed!";
            Logger.Warn(msg);
            Logger.Event(dto.FromDestination.ToString(), dto.Destination.ToString(), msg);

            return false;
        }


    }
    #endregion
}
