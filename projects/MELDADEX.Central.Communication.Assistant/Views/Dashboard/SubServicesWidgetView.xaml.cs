/*
 * Dashboard widget control implementing IDashboardWidgetView, whose ViewModel attribute names
 * SubServicesWidgetViewModel, and whose code-behind only loads its XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Dashboard
{
    [ViewModel(typeof(SubServicesWidgetViewModel))]
    public partial class SubServicesWidgetView : UserControl, IDashboardWidgetView
    {
        public SubServicesWidgetView()
        {
            // Without this call the control renders empty, because all of its content is declared
            // in XAML.
            InitializeComponent();
        }
    }
}
