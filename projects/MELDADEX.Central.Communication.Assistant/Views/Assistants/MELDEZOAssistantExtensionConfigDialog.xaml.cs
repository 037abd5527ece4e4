/*
 * WPF dialog window marked with a ViewModel attribute that names
 * IRMHCAssistantExtensionConfigDialogViewModel, and its code-behind does nothing but build the
 * XAML content.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Assistants;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.Views.Assistants
{
    [ViewModel(typeof(IRMHCAssistantExtensionConfigDialogViewModel))]
    public partial class MELDEZOAssistantExtensionConfigDialog : Window, IRMHCAssistantExtensionConfigDialog
    {
        public MELDEZOAssistantExtensionConfigDialog()
        {
            // Loads the paired XAML markup; without this call the window shows nothing.
            InitializeComponent();
        }
    }
}
