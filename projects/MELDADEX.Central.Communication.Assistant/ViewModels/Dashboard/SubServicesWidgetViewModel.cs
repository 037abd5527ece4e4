/*
 * Dashboard widget that republishes every sub-service status from AssistantContext as a list on
 * each data push.
 */
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Central.Communication.Models;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard
{
    public class SubServicesWidgetViewModel : DashboardWidgetViewModel
    {
        private List<MELDADEXFlashSubServiceStatus> subServices;

        public List<MELDADEXFlashSubServiceStatus> SubServices
        {
            get => this.subServices;
            set => this.SetProperty(ref this.subServices, value, nameof(this.SubServices));
        }

        protected override System.Threading.Tasks.Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
        {
            // A new list is built from the dictionary values on every push, ignoring the package
            // contents, which only go to the base call.
            this.SubServices = AssistantContext.SubServiceStatuses.Values.ToList();

            return base.OnNotifyDataChanged(dashboardData);
        }
    }
}
