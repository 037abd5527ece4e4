/*
 * Wizard page control implementing IRMHCWizardStoresView, tied by a ViewModel attribute to
 * IRMHCWizardStoresViewModel, with no logic beyond loading XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardStoresViewModel))]
    public partial class MELDEZOWizardStoresView : UserControl, IRMHCWizardStoresView
    {
        #region Constructor
        public MELDEZOWizardStoresView()
        {
            // Must run before the page is used, so that its elements declared in XAML exist.
            InitializeComponent();
        }
        #endregion
    }
}
