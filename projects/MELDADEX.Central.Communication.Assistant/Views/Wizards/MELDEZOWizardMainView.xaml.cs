/*
 * Wizard page control implementing IRMHCWizardMainView, whose ViewModel attribute names
 * IRMHCWizardMainViewModel, and whose code-behind only loads its XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardMainViewModel))]
    public partial class MELDEZOWizardMainView : UserControl, IRMHCWizardMainView
    {
        #region Constructor
        public MELDEZOWizardMainView()
        {
            // Must run first so that the controls declared in XAML exist.
            InitializeComponent();
        }
        #endregion
    }
}
