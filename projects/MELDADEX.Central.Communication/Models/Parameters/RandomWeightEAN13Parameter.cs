/*
 * Parameter for the business command named by CommandName; it carries an EAN-13 code string and a
 * SyncGuid.
 */
using System;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Central.Communication.Models.Parameters
{
    public class RandomWeightEAN13Parameter : BusinessCommandParameter
    {
        #region Const Fields
        public const string CommandName = "RandomWeightEAN13";
        #endregion

        #region properties
        public string CodeRandomWeightEAN13 { get; set; }
        public Guid SyncGuid { get; set; }
        #endregion
    }
}
