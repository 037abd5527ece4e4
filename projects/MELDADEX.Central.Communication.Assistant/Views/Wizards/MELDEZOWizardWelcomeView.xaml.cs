/*
 * Wizard page control implementing IRMHCWizardWelcomeView, whose ViewModel attribute names
 * IRMHCWizardWelcomeViewModel, and whose code-behind only loads its XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardWelcomeViewModel))]
    public partial class MELDEZOWizardWelcomeView : UserControl, IRMHCWizardWelcomeView
    {
        #region Constructor
        public MELDEZOWizardWelcomeView()
        {
            // Builds the element tree from the paired XAML file; without this call the page shows
            // nothing.
            InitializeComponent();
        }
        #endregion
    }
}
