/*
 * A lookless control carrying one bool Status, false by default, for a template to render.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.FlashBridge.Application.Controls
{
    public class ServiceStatusControl : Control
    {
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(bool), typeof(ServiceStatusControl), new PropertyMetadata(false));

        static ServiceStatusControl()
        {
            // Makes WPF look up a default style keyed by this type, so the control's look comes
            // from a theme template rather than from Control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceStatusControl), new FrameworkPropertyMetadata(typeof(ServiceStatusControl)));
        }

        public bool Status
        {
            get { return (bool)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
    }
}
