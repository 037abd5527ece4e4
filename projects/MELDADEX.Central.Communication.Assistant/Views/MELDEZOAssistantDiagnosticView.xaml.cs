/*
 * WPF user control with its layout in the XAML, paired through the ViewModel attribute with
 * IRMHCAssistantDiagnosticViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantDiagnosticView.xaml
	/// </summary>
	[ViewModel(typeof(IRMHCAssistantDiagnosticViewModel))]
    public partial class MELDEZOAssistantDiagnosticView : UserControl, IRMHCAssistantDiagnosticView
	{
		#region -> Construtors and Destructors <-

		public MELDEZOAssistantDiagnosticView()
		{
			// Loads the XAML markup; it must run before any named element is touched.
			this.InitializeComponent();
		}

		#endregion
	}
}
