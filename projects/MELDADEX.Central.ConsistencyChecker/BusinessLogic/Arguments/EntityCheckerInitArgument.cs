/*
 * Carries the settings a checker starts with: the store, its database, the central server and the
 * date range to check, or SyncAll to check every record.
 */
using MELDADEX.Communication.Flash.Arguments;
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments
{
    public class EntityCheckerInitArgument : MELDADEXFlashComponentInitArgument
    {
        public int StoreID { get; set; }

        public int Version { get; set; }

        public string CentralRestServerUrl { get; set; }

        public string DbConnectionString { get; set; }

        public DateTime FromDate { get; set; }

        /// <summary>
        /// The checkers use ToDate as an inclusive upper bound.
        /// </summary>
        public DateTime ToDate { get; set; }

        public bool SyncAll { get; set; }

        //For some entities like settle product, assume we already have data in central, but need to update all from store to central
        public bool UpdateExistingData { get; set; }
    }
}
