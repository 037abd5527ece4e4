/*
 * Wizard page control implementing IRMHCWizardHubConfigView, tied by a ViewModel attribute to
 * IRMHCWizardHubConfigViewModel, with no logic beyond loading XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardHubConfigViewModel))]
    public partial class MELDEZOWizardHubConfigView : UserControl, IRMHCWizardHubConfigView
    {
        #region Constructor
        public MELDEZOWizardHubConfigView()
        {
            // Loads the page layout and the bindings declared in the paired XAML file.
            InitializeComponent();
        }
        #endregion
    }
}
