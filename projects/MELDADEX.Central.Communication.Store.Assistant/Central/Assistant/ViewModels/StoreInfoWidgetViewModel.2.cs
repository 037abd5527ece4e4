/*
 * Shows today's store activity counts on a dashboard widget and defines the model that holds them.
 * On each dashboard data change, and only while the service reports as running, the widget reads
 * the main database connection string from its context and runs GetStoreInfo. That method runs one
 * query returning a single row of five counts, which is mapped onto a StoreInfoModel whose setters
 * notify bound views.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Central.Assistant.ViewModels
{
    public class StoreInfoWidgetViewModel : DashboardWidgetViewModel
    {
        private StoreInfoModel storeInfor;
        public StoreInfoModel StoreInfo
        {
            get => this.storeInfor;
            set => base.SetProperty(ref this.storeInfor, value);
        }
        protected override Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
        {
            if (base.IsServiceRunning)
            {
                // Task.Run moves the query to a thread-pool thread and GetResult blocks until it
                // finishes, so StoreInfo is set before the base handler runs; when the service is
                // not running, the previous counts stay on screen.
                StoreInfo = Task.Run(async () =>
                {
                    // Both casts are direct, so a context or config of any other type throws
                    // InvalidCastException here.
                    return await GetStoreInfo(((MELDADEXFlashServiceConfig)((MELDADEXFlashContext)AssistantContext).Config).MainDatabaseConnectionString);
                }).GetAwaiter().GetResult();
            }
            return base.OnNotifyDataChanged(dashboardData);
        }
        public async Task<StoreInfoModel> GetStoreInfo(string connectionString)
        {
            // Each subquery counts rows whose date part equals the server's current date, ignoring
            // time of day. The three PurchaseOrder counts all require Status 5 and are split by
            // POType: 0 goes to PurchaseOrder, 2 to TransferIn, 3 to TransferOut.
            var queryString = @"SELECT 
(SELECT COUNT(1) FROM [Transaction] WHERE CONVERT(DATE,[Time])=CONVERT(Date,GETDATE())) as PosTransactions,
(SELECT COUNT(1) FROM [Order] WHERE CONVERT(DATE,[Time])=CONVERT(Date,GETDATE()))  as PosOrders,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 0 AND [Status] = 5) as PurchaseOrder,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 2 AND [Status] = 5) as TransferIn,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 3 AND [Status] = 5) as TransferOut
";
            var data = await MELDADEX.Framework.Helpers.DataHelpers.Map<StoreInfoModel>(connectionString, queryString);
            // If no row comes back, a new model with every count at 0 is returned, so the widget
            // never binds to null from this path.
            return data.FirstOrDefault() ?? new StoreInfoModel();
        }
    }

    public class StoreInfoModel: ViewModelBase
    {
        private int posTransactions;
        private int posOrders;
        private int purchaseOrder;
        private int transferIn;
        private int transferOut;

        /// <summary>
        /// These property names match the column aliases in the GetStoreInfo query.
        /// </summary>
        public int PosTransactions
        {
            get => this.posTransactions;
            set => base.SetProperty(ref this.posTransactions, value);
        }
        public int PosOrders
        {
            get => this.posOrders;
            set => base.SetProperty(ref this.posOrders, value);
        }

        public int PurchaseOrder
        {
            get => this.purchaseOrder;
            set => base.SetProperty(ref this.purchaseOrder, value);
        }

        public int TransferIn
        {
            get => this.transferIn;
            set => base.SetProperty(ref this.transferIn, value);
        }

        public int TransferOut
        {
            get => this.transferOut;
            set => base.SetProperty(ref this.transferOut, value);
        }
    }
}
