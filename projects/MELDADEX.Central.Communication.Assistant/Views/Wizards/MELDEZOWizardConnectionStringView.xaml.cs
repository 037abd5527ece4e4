/*
 * WPF user control among the Wizards views, paired by the ViewModel attribute with
 * IRMHCWizardConnectionStringViewModel; its layout is in the XAML.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

namespace MELDADEX.Central.Communication.Assistant.Views.Wizards
{
    /// <summary>
    /// Interaction logic for MELDEZOWizardConnectionStringView.xaml
    /// </summary>
    [ViewModel(typeof(IRMHCWizardConnectionStringViewModel))]
    public partial class MELDEZOWizardConnectionStringView : UserControl, IRMHCWizardConnectionStringView
    {
        public MELDEZOWizardConnectionStringView()
        {
            // Loads the XAML markup; it must run before any named element is used.
            InitializeComponent();
        } 
    }
}
