/*
 * Dashboard widget control implementing IDashboardWidgetView, tied by its ViewModel attribute to
 * ServiceWidgetViewModel, with no logic beyond loading XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Dashboard
{
    [ViewModel(typeof(ServiceWidgetViewModel))]
    public partial class ServiceWidgetView : UserControl, IDashboardWidgetView
    {
        public ServiceWidgetView()
        {
            // Builds the element tree declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
