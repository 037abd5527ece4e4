/*
 * WPF user control whose XAML holds all of its content; the ViewModel attribute links it to
 * IRMHCAssistantEventViewerViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantEventViewerView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantEventViewerViewModel))]
    public partial class MELDEZOAssistantEventViewerView : UserControl, IRMHCAssistantEventViewerView
    {
        #region -> Construtors and Destructors <-

        public MELDEZOAssistantEventViewerView()
        {
            // Creates the controls declared in the XAML and sets their named fields.
            InitializeComponent();
        }

        #endregion
    }
}
