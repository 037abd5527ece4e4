/*
 * WPF user control with its layout in the XAML; the ViewModel attribute pairs it with
 * IRMHCAssistantLicenseViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Central.Communication.Assistant.ViewModels;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantLicenseView.xaml
	/// </summary>
	[ViewModel(typeof(IRMHCAssistantLicenseViewModel))]
	public partial class MELDEZOAssistantLicenseView : UserControl, IRMHCAssistantLicenseView
	{
		#region -> Construtors and Destructors <-

		public MELDEZOAssistantLicenseView()
		{
			// Loads the XAML markup, creating the controls and their named fields.
			InitializeComponent();
		}

		#endregion
	}
}
