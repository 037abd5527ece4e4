/*
 * A window that is never really closed: minimizing or closing only hides it, so the single
 * instance the controller keeps can be shown again.
 */
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Windows;

namespace MELDADEX.Central.FlashBridge.Application.Views
{
    /// <summary>
    /// Interaction logic for FlashBridgeDetailWindow.xaml
    /// </summary>
    public partial class FlashBridgeDetailWindow : Window, IView
    {
        public FlashBridgeDetailWindow()
        {
            InitializeComponent();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                this.Hide();
            }
            base.OnStateChanged(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window and its bound view model alive for the next
            // double-click on the tray icon.
            e.Cancel = true;
            this.Hide();
            base.OnClosing(e);
        }
    }
}
