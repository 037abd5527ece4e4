/*
 * A dashboard widget view whose code only loads its XAML. The ViewModel attribute names
 * StoreInfoWidgetViewModel, and it implements IDashboardWidgetView.
 */
using MELDADEX.Central.Communication.Assistant.Views.Dashboard;
using MELDADEX.Central.Communication.Central.Assistant.ViewModels;
using MELDADEX.Framework.MVVM.Attributes;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant.Views
{
	/// <summary>
	/// Interaction logic for StoreInfoWidgetView.xaml
	/// </summary>
	[ViewModel(typeof(StoreInfoWidgetViewModel))]
	public partial class StoreInfoWidgetView : UserControl, IDashboardWidgetView
	{
		public StoreInfoWidgetView()
		{
			InitializeComponent();
		}
	}
}
