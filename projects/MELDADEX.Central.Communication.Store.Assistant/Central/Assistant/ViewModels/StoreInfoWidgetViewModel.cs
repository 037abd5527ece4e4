/*
 * Shows today's store activity counts on a dashboard widget. Each dashboard data change re-runs
 * GetStoreInfo against the main store database, but only while the service reports as running.
 * GetStoreInfo runs one query that returns a single row of five counts and maps it onto a
 * StoreInfoModel.
 */
using MELDADEX.Central.Communication.Assistant.ViewModels.Dashboard;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Controllers;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.UI.MVVM;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Central.Assistant.ViewModels;

public class StoreInfoWidgetViewModel : DashboardWidgetViewModel
{
    private StoreInfoModel storeInfor;

    public StoreInfoModel StoreInfo
    {
        get => storeInfor;
        set => SetProperty(ref storeInfor, value);
    }
    protected override Task OnNotifyDataChanged(MELDEZODashboardDataPackage dashboardData)
    {

        if (IsServiceRunning)
        {
            // The query runs on a thread-pool task and GetResult blocks this method until it
            // finishes, so StoreInfo is set before the base handler runs. When the service is not
            // running, the previous counts stay on screen.
            StoreInfo = Task.Run(async () =>
                        await GetStoreInfo(AssistantContext.Config.MainDatabaseConnectionString)).GetAwaiter().GetResult();



        }





        return base.OnNotifyDataChanged(dashboardData);
    }
    public async Task<StoreInfoModel> GetStoreInfo(string connectionString)
    {
        // Each subquery keeps only rows whose date part equals the server's current date, so time
        // of day is ignored. The three PurchaseOrder counts all require Status 5 and are split by
        // POType: 0 goes to PurchaseOrder, 2 to TransferIn, 3 to TransferOut.
        string query = @"SELECT 
(SELECT COUNT(1) FROM [Transaction] WHERE CONVERT(DATE,[Time])=CONVERT(Date,GETDATE())) as PosTransactions,
(SELECT COUNT(1) FROM [Order] WHERE CONVERT(DATE,[Time])=CONVERT(Date,GETDATE()))  as PosOrders,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 0 AND [Status] = 5) as PurchaseOrder,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 2 AND [Status] = 5) as TransferIn,
(SELECT COUNT(1) FROM  [PurchaseOrder] WHERE CONVERT(DATE,[DateCreated])=CONVERT(Date,GETDATE()) AND POType != 5 AND POType = 3 AND [Status] = 5) as TransferOut
";
        var valueList = await DataHelpers.Map<StoreInfoModel>(connectionString, query);
        // If no row comes back, a new model is returned with every count at 0, so the widget never
        // binds to null.
        return valueList.FirstOrDefault() ?? new StoreInfoModel();
    }
}
