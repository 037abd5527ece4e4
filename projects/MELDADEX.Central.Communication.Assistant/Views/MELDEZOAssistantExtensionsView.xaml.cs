/*
 * WPF user control paired by the ViewModel attribute with IRMHCAssistantExtensionsViewModel, which
 * comes from the Assistants view-model namespace.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels.Assistants;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantExtensionsView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantExtensionsViewModel))]
    public partial class MELDEZOAssistantExtensionsView : UserControl, IRMHCAssistantExtensionsView
    {
        public MELDEZOAssistantExtensionsView()
        {
            // Builds the content declared in the XAML; no other setup is done here.
            InitializeComponent();
        }        
    }
}
