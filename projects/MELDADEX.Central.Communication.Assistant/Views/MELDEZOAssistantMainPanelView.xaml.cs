/*
 * WPF user control laid out in the XAML and paired by the ViewModel attribute with
 * IRMHCAssistantMainPanelViewModel.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantMainPanelView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantMainPanelViewModel))]
    public partial class MELDEZOAssistantMainPanelView : UserControl, IRMHCAssistantMainPanelView
    {
        public MELDEZOAssistantMainPanelView()
        {
            // Creates the content defined in the XAML; the control has no other setup.
            InitializeComponent();
        }
    }
}
