namespace MELDADEX.Central.Communication.Store.Assistant.Views;

public partial class StoreInfoWidgetView
{
}
