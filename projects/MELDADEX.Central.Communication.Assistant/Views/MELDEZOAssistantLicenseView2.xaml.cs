/*
 * WPF user control paired by the ViewModel attribute with IRMHCAssistantLicenseViewModel2, a
 * separate interface from the one MELDEZOAssistantLicenseView uses.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// Interaction logic for MELDEZOAssistantLicenseView2.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCAssistantLicenseViewModel2))]
    public partial class MELDEZOAssistantLicenseView2 : UserControl, IRMHCAssistantLicenseView2
    {
        #region -> Construtors and Destructors <-

        public MELDEZOAssistantLicenseView2()
        {
            // Builds the controls declared in the XAML; named elements are null before this call.
            InitializeComponent();
        }

        #endregion
    }
}
