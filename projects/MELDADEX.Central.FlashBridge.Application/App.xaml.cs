/*
 * Startup reads the store number, lets only one process per store continue, then starts the
 * forwarding controller, which is stopped again on exit.
 */
using System;
using System.Threading;
using System.Windows;

namespace MELDADEX.Central.FlashBridge.Application
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private static Mutex AliveMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            MELDADEX.Framework.Helpers.ServiceHelper.ServicePointManager_Init();

            // Stays 0 when no argument is given or it is not a number: "12" gives 12, "abc" gives
            // 0.
            int storeId = 0;
            if (e.Args.Length > 0)
                int.TryParse(e.Args[0], out storeId);

            if (!CheckSingleInstance(storeId))
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            base.OnStartup(e);

            Components.BOForwardController.Run(storeId);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Components.BOForwardController.Exit();
            base.OnExit(e);
        }

        private bool CheckSingleInstance(int storeId)
        {
            bool isNew;

            // The mutex name is built from the store id, so different stores can run side by side;
            // the created mutex stays owned through the static field.
            if (Mutex.TryOpenExisting(Constants.GetBridgeAppName(storeId), out Mutex _))
                return false;

            AliveMutex = new Mutex(true, Constants.GetBridgeAppName(storeId), out isNew);
            if (!isNew)
                return false;

            System.GC.KeepAlive(AliveMutex);

            return true;
        }
    }
}
