/*
 * WPF user control paired by the ViewModel attribute with IRMHCAssistantSettingsViewModel; its
 * layout is in the XAML.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Views
{
	/// <summary>
	/// Interaction logic for MELDEZOAssistantSettingView.xaml
	/// </summary>
	[ViewModel( typeof(IRMHCAssistantSettingsViewModel) )]
	public partial class MELDEZOAssistantSettingsView : UserControl, IRMHCAssistantSettingsView
	{
		public MELDEZOAssistantSettingsView()
		{
			// Builds the controls declared in the markup.
			this.InitializeComponent();
		}
	}
}
