/*
 * WPF user control among the Wizards views, linked by the ViewModel attribute to
 * IRMHCWizardFinalizeViewModel, with its layout in the XAML.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// Interaction logic for MELDEZOWizardFinalizeView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCWizardFinalizeViewModel))]
    public partial class MELDEZOWizardFinalizeView : UserControl, IRMHCWizardFinalizeView
    {
        #region -> Construtors and Destructors <-

        public MELDEZOWizardFinalizeView()
        {
            // Creates the controls defined in the markup; named parts exist only after this call.
            InitializeComponent();
        }

        #endregion
    }
}
