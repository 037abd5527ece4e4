/*
 * Holds the five daily counts shown by the store info widget. Every setter goes through
 * SetProperty, so bound views refresh when a value changes.
 */
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Central.Assistant.ViewModels;

public class StoreInfoModel : ViewModelBase
{
    private int posTransactions;
    private int posOrders;
    private int purchaseOrder;
    private int transferIn;
    private int transferOut;

    /// <summary>
    /// These property names match the column aliases in the query in
    /// StoreInfoWidgetViewModel.GetStoreInfo.
    /// </summary>
    public int PosTransactions
    {
        get => posTransactions;
        set => SetProperty(ref posTransactions, value);
    }
    public int PosOrders
    {
        get => posOrders;
        set => SetProperty(ref posOrders, value);
    }
    public int PurchaseOrder
    {
        get => purchaseOrder;
        set => SetProperty(ref purchaseOrder, value);
    }
    public int TransferIn
    {
        get => transferIn;
        set => SetProperty(ref transferIn, value);
    }
    public int TransferOut
    {
        get => transferOut;
        set => SetProperty(ref transferOut, value);
    }
}
