/*
 * Carries the fields of a transfer-order update request as plain settable properties, layered on
 * the BusinessCommandParameter base.
 */
using System;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.SyncClientHelper.Models.Parameters
{
    public class UpdateTransferOrderParameter: BusinessCommandParameter
    {        
        public string OrderNumber { get; set; }
        public int POType { get; set; }
        public int StoreID { get; set; }
        public Guid CentralServiceID { get; set; }
    }
}
