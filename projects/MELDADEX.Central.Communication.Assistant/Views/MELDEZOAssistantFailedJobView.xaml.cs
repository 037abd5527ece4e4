/*
 * WPF user control whose layout sits in the XAML, linked by the ViewModel attribute to
 * IRMHCAssistantFailedJobViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantFailedJobView.xaml
	/// </summary>
	[ViewModel(typeof(IRMHCAssistantFailedJobViewModel))]
	public partial class MELDEZOAssistantFailedJobView : UserControl, IRMHCAssistantFailedJobView
	{
		#region -> Construtors and Destructors <-

		public MELDEZOAssistantFailedJobView()
		{
			// Builds the element tree defined in the markup; nothing else runs here.
			InitializeComponent();
		}

		#endregion
	}
}
