/*
 * Dashboard widget control implementing IDashboardWidgetView, whose ViewModel attribute names
 * JobsWidgetViewModel, and whose code-behind only loads its XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Dashboard
{
    [ViewModel(typeof(JobsWidgetViewModel))]
    public partial class JobsWidgetView : UserControl, IDashboardWidgetView
    {
        public JobsWidgetView()
        {
            // Must run first so that the elements declared in XAML exist.
            InitializeComponent();
        }
    }
}
