/*
 * Dashboard widget view for the store's daily counts. The ViewModel attribute binds it to
 * StoreInfoWidgetViewModel, and IDashboardWidgetView lets the store dashboard load it through
 * LoadWidget.
 */
using MELDADEX.Central.Communication.Assistant.Views.Dashboard;
using MELDADEX.Central.Communication.Central.Assistant.ViewModels;
using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Framework.UI.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Store.Assistant.Views;

[ViewModel(typeof(StoreInfoWidgetViewModel))]
public partial class StoreInfoWidgetView : UserControl, IDashboardWidgetView
{
    public StoreInfoWidgetView()
    {
        InitializeComponent();
    }
}
