/*
 * Wizard page control implementing IRMHCWizardServicesConfigView, whose ViewModel attribute names
 * IRMHCWizardServicesConfigViewModel, and whose code-behind only loads its XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardServicesConfigViewModel))]
    public partial class MELDEZOWizardServicesConfigView : UserControl, IRMHCWizardServicesConfigView
    {
        #region Constructor
        public MELDEZOWizardServicesConfigView()
        {
            // Loads the paired XAML markup, which holds all of the page's content and bindings.
            InitializeComponent();
        }
        #endregion
    }
}
