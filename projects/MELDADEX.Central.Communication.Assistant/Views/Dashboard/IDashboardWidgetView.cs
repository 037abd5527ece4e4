using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views.Dashboard
{
    /// <summary>
    /// A widget the dashboard loads into its widget regions.
    /// </summary>
    public interface IDashboardWidgetView : IView
    {
    }
}
