/*
 * WPF user control, like MELDEZOAssistantDashboardV2View, paired by the ViewModel attribute with
 * IRMHCAssistantDashboardViewModel and exposed as IRMHCAssistantDashboardView; its layout lives in
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantDashboardView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantDashboardViewModel))]
    public partial class MELDEZOAssistantDashboardView : UserControl, IRMHCAssistantDashboardView
    {
        #region -> Construtors and Destructors <-

        public MELDEZOAssistantDashboardView()
        {
            // Loads the XAML markup and connects it to this control.
            InitializeComponent();
        }

        #endregion
    }
}
