/*
 * A WPF Window, not a UserControl, used as a dialog; the ViewModel attribute pairs it with
 * IRMHCAssistantFailedJobDetailDialogViewModel, and its layout is in the XAML.
 */
using System.Windows;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantFailedJobDetailDialog.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantFailedJobDetailDialogViewModel))]
    public partial class MELDEZOAssistantFailedJobDetailDialog : Window, IRMHCAssistantFailedJobDetailDialog
    {
        #region -> Construtors and Destructors <-

        public MELDEZOAssistantFailedJobDetailDialog()
        {
            // Loads the window's XAML content.
            InitializeComponent();
        }

        #endregion
    }
}
