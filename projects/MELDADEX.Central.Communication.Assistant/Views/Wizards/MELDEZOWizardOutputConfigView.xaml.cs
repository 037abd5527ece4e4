/*
 * Wizard page control implementing IRMHCWizardOutputConfigView, tied by a ViewModel attribute to
 * IRMHCWizardOutputConfigViewModel, with no logic beyond loading XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    [ViewModel(typeof(IRMHCWizardOutputConfigViewModel))]
    public partial class MELDEZOWizardOutputConfigView : UserControl, IRMHCWizardOutputConfigView
    {
        #region Constructor
        public MELDEZOWizardOutputConfigView()
        {
            // Builds the controls declared in XAML; without this call the page renders empty.
            InitializeComponent();
        }
        #endregion
    }
}
