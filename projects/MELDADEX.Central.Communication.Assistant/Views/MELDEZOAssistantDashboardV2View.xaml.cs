/*
 * WPF user control whose layout lives in the XAML; the ViewModel attribute pairs it with
 * IRMHCAssistantDashboardViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantDashboardV2View.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantDashboardViewModel))]
    public partial class MELDEZOAssistantDashboardV2View : UserControl, IRMHCAssistantDashboardView
    {
        #region -> Construtors and Destructors <-

        public MELDEZOAssistantDashboardV2View()
        {
            // Builds the element tree from the XAML; named parts are null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
