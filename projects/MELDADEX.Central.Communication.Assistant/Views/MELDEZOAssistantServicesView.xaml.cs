/*
 * WPF user control with its layout in the XAML; the ViewModel attribute links it to
 * IRMHCAssistantServicesViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantServicesView.xaml
	/// </summary>
	[ViewModel(typeof(IRMHCAssistantServicesViewModel))]
	public partial class MELDEZOAssistantServicesView : UserControl, IRMHCAssistantServicesView
	{
		#region -> Construtors and Destructors <-

		public MELDEZOAssistantServicesView()
		{
			// Loads the markup and builds the element tree.
			InitializeComponent();
		}

		#endregion
	}
}
