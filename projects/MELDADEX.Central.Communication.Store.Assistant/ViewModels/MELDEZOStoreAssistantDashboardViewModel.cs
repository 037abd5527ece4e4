/*
 * Store-side dashboard view model that reports itself as the client app and chooses which widgets
 * the dashboard loads.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views.Dashboard;

namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantDashboardViewModel : MELDEZOAssistantDashboardV2ViewModel
    {
        public MELDEZOStoreAssistantDashboardViewModel() : base()
        {
        }

        public override bool IsClientApp => true;

        /// <summary>
        /// Widgets are added in the listed order, so the store counts widget is loaded last, after
        /// the service, sub-service and jobs widgets.
        /// </summary>
        protected override void LoadWidgets()
        {
            base.LoadWidget<ServiceWidgetView>();
            base.LoadWidget<SubServicesWidgetView>();
            base.LoadWidget<JobsWidgetView>();
            base.LoadWidget<Views.StoreInfoWidgetView>();
        }
    }
}
