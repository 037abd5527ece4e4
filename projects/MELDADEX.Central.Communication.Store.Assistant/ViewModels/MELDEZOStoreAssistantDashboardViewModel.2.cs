/*
 * Store-side dashboard view model that reports itself as a client app and fills the dashboard with
 * its own fixed set of four widgets.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels;
using MELDADEX.Central.Communication.Assistant.Views.Dashboard;
using MELDADEX.Central.Communication.Store.Assistant.Views;
using MELDADEX.Framework.Logger;


namespace MELDADEX.Central.Communication.Store.Assistant.ViewModels
{
    public class MELDEZOStoreAssistantDashboardViewModel : MELDEZOAssistantDashboardV2ViewModel
    {
        public MELDEZOStoreAssistantDashboardViewModel()
        {
            
        }

        public override bool IsClientApp => true;

        /// <summary>
        /// No base call is made, so these four widgets replace the base set and are loaded in this
        /// order: service, sub-services, jobs, store info.
        /// </summary>
        protected override void LoadWidgets()
        {
            this.LoadWidget<ServiceWidgetView>();
            this.LoadWidget<SubServicesWidgetView>();
            this.LoadWidget<JobsWidgetView>();
            this.LoadWidget<StoreInfoWidgetView>();
        }
    }

}
