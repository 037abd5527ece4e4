/*
 * Runs the store's forwarding loop behind a tray icon. Run initializes the single shared instance
 * with the store id and starts a 3-second timer. Each tick stops the timer and counts queued
 * packages in the vault. If any remain, it starts the worker and leaves the timer stopped until
 * the worker completes, so passes never overlap. Status reaches the detail view model whenever one
 * exists.
 */
using MELDADEX.Central.FlashBridge.Application.Arguments;
using MELDADEX.Central.FlashBridge.Application.ViewModels;
using System.Reflection;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System.Windows;
using MELDADEX.Central.FlashBridge.Application.Views;
using System;
using System.ComponentModel;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using MELDADEX.Framework.Helpers;
using System.Windows.Threading;
using System.Timers;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MELDADEX.Central.FlashBridge.Models;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Central.FlashBridge.Application.Components
{
    public class BOForwardController : MELDADEXInitializableComponent<BOForwardControllerInitArgument>
    {
        #region Constants
        /// <summary>
        /// Milliseconds between checks, counted from when the timer is restarted rather than from
        /// the previous tick.
        /// </summary>
        const int BOCheckerInterval = 3000;
        #endregion

        #region Fields
        static BOForwardController instance;

        FlashBridgeDetailViewModel flashBridgeDetailViewModel;
        FlashBridgeDetailWindow flashBridgeDetailWindow;
        #endregion

        #region Properties
        public static BOForwardController Instance
        {
            get
            {
                if (instance == null)
                    instance = new BOForwardController();
                return instance;
            }
        }

        public int StoreId => InitArgument.StoreId;

        public bool IsConnected { get; internal set; }

        public int RemainCount { get; internal set; }

        NotifyIcon NotifyIcon { get; set; }

        System.Windows.Forms.Timer Timer { get; set; }

        BOForwardWorker Worker { get; set; }

        MELDADEXFlashBridgeVault Vault { get; set; }
        #endregion

        #region Functions
        #region Public Functions
        public static void Run(int storeId)
        {
            Instance.Initialize(new BOForwardControllerInitArgument { StoreId = storeId });
            Instance.Start();
        }

        public static void Exit()
        {
            Instance.Stop();
        }
        #endregion

        #region Overriden Functions
        protected override void OnInitialize(BOForwardControllerInitArgument argument)
        {
            base.OnInitialize(argument);

            //MELDADEXFlashBridgeLogger init
            var rmhloggerInitArgument = new MELDADEXLoggerInitArgument
            {
                SourceName = "MELDEZO Flash Bridge",
                Folder = Constants.LogFolder,
                FileName = "MELDEZOFlashBridge"
            };
            MELDADEXFlashBridgeLogger.Instance.Initialize(rmhloggerInitArgument);

            // The shared logger is attached to the init argument; the vault and worker below are
            // given InitArgument.Logger.
            argument.Logger = MELDADEXFlashBridgeLogger.Instance;

            NotifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Text = Constants.GetProcessTitle(StoreId),
                Icon = new System.Drawing.Icon(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Icon.ico")),
                Visible = true,
                ContextMenuStrip = new ContextMenuStrip()
            };

            NotifyIcon.DoubleClick += NotifyIcon_DoubleClick;

            NotifyIcon.ContextMenuStrip.Items.Add("Exit", null, OnExitClick);

            Vault = new MELDADEXFlashBridgeVault();
            // The vault connection string depends on the store id, so each store reads its own
            // queue; a fresh ComponentID is generated on every start.
            Vault.Initialize(new MELDADEXVaultInitArgument()
            {
                Config = new MELDADEXVaultConfig
                {
                    ComponentID = Guid.NewGuid(),
                    ConnectionString = Constants.GetVaultConnectionString(StoreId)
                },
                Location = Constants.VaultFolder,
                Logger = InitArgument.Logger
            });

            var config = Vault.GetFirst<MELDADEXFlashBridgeConfig>();
            // Without a config record the app shuts down before Worker and Timer are created,
            // which is why Start and Stop check Timer for null.
            if (config == null)
            {
                Logger?.Info("There are no config for Flash Bridge");
                System.Windows.Application.Current.Shutdown();
                return;
            }

            //instanciate worker
            Worker = new BOForwardWorker();
            // The worker is given the same store's vault plus the hub URL and current destination
            // from the config record.
            Worker.Initialize(new BOForwardWorkerInitArgument
            {
                VaultConnectionString = Constants.GetVaultConnectionString(StoreId),
                VaultFolder = Constants.VaultFolder,
                CurrentDestination = config.CurrentDestination,
                HubInputUrl = config.HubUrl,
                Logger = InitArgument.Logger
            });
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            Timer = new System.Windows.Forms.Timer
            {
                Interval = BOCheckerInterval
            };
            Timer.Tick += Timer_Tick;
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // The window and view model are built once and share the controller's vault; because
            // the window only hides, later double-clicks reuse them.
            if (flashBridgeDetailWindow == null)
            {
                flashBridgeDetailWindow = new FlashBridgeDetailWindow();
                flashBridgeDetailViewModel = new FlashBridgeDetailViewModel()
                {
                    Vault = Vault,
                };
                flashBridgeDetailViewModel.SetView(flashBridgeDetailWindow);
            }

            // ShowDialog on a window that is already visible throws, so it is only called while
            // the window is hidden.
            if (!flashBridgeDetailWindow.IsVisible)
                flashBridgeDetailWindow.ShowDialog();
        }

        #endregion
        #endregion

        #region Methods
        private void Start()
        {
            Timer?.Start();
        }

        private void Stop()
        {
            if (Timer != null)
            {
                Timer.Tick -= Timer_Tick;
                Timer.Dispose();
            }

            if (NotifyIcon != null)
            {
                NotifyIcon.Visible = false;
                NotifyIcon.Dispose();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // A true result means the worker was started; the timer then stays stopped until
            // Worker_RunWorkerCompleted restarts it.
            if (DoWork())
                return;

            flashBridgeDetailViewModel?.UpdateStatus(IsConnected, RemainCount);
            Timer.Start();
        }

        private bool DoWork()
        {
            // When the worker is busy this returns false, so the tick only refreshes status and
            // restarts the timer.
            if (Worker.IsBusy)
                return false;

            IsConnected = Worker.IsConnected;

            try
            {
                RemainCount = Vault.Count<BusinessObjectHolder>();
                // An empty queue resets the tooltip to the plain title and starts no work.
                if (RemainCount == 0)
                {
                    NotifyIcon.Text = Constants.GetProcessTitle(StoreId);
                    return false;
                }
            }
            catch (IOException)
            {
                // An IOException while counting is skipped without logging and retried on the next
                // tick; other errors are logged.
                return false;
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
                return false;
            }

            // With 4 queued packages the tooltip reads the title followed by " - 4 package(s)
            // left."
            NotifyIcon.Text = $"{Constants.GetProcessTitle(StoreId)} - {RemainCount} package(s) left.";
            Worker.RunWorkerAsync();
            return true;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RemainCount is not recounted here, so the view model gets the count from before this
            // pass; a zero count reaches it on the next idle tick.
            Timer.Start();
            IsConnected = Worker.IsConnected;
            flashBridgeDetailViewModel?.UpdateStatus(IsConnected, RemainCount);
        }

        private void OnExitClick(Object sender, EventArgs e)
        {
            // Environment.Exit ends the process straight away, so the icon is disposed here to
            // take it off the tray.
            Timer.Stop();
            NotifyIcon.Dispose();
            Environment.Exit(0);
        }

        #endregion
    }
}
