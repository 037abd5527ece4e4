/*
 * WPF user control whose layout is in the XAML, tied by the ViewModel attribute to
 * IRMHCAssistantLogViewModel.
 */
using System.Windows.Controls;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantLogView.xaml
	/// </summary>
	[ViewModel( typeof(IRMHCAssistantLogViewModel) )]
	public partial class MELDEZOAssistantLogView : UserControl, IRMHCAssistantLogView
	{
		#region -> Construtors and Destructors <-

		public MELDEZOAssistantLogView()
		{
			// Loads the markup into this control and connects its named fields.
			this.InitializeComponent();
		}
		
		#endregion
	}
}
