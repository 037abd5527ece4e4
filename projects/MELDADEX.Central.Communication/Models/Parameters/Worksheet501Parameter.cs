/*
 * Describes a worksheet by sync GUID, numeric ID and name, and also holds a central service ID and
 * a batch size that the constructor sets to 500.
 */
using MELDADEX.Communication.Core.Models;
using System;

namespace MELDADEX.Central.Communication.Models.Parameters
{
    public class Worksheet501Parameter : BusinessCommandParameter
    {
        #region Default Value

        private int _batchSize;
        #endregion

        #region Properties

        /// <summary>
        /// Passes straight through to _batchSize with no range check, so zero or negative values
        /// are stored as given.
        /// </summary>
        public int BachSize
        {
            get { return this._batchSize; }
            set
            {
                this._batchSize = value;
            }
        }

        public Guid WorksheetSyncGuid { get; set; }
        public int WorksheetID { get; set; }
        public string WorksheetName { get; set; }
        public Guid CentralServiceID { get; set; }
        #endregion

        #region Constructors

        public Worksheet501Parameter()
        {
            this._batchSize = 500;
        }

        #endregion
    }
}
