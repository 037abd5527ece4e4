using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Models.Dashboard;
using MELDADEX.Communication.Flash.Components.Clients;
using MELDADEX.Communication.Flash.Helpers;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.UI;
using MELDADEX.Communication.Flash.Services.Clients;
using MELDADEX.Central.Communication.UI;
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
            this.SubServices = AssistantContext.SubServiceStatuses.Values.ToList();

            return base.OnNotifyDataChanged(dashboardData);
        }
    }
}
