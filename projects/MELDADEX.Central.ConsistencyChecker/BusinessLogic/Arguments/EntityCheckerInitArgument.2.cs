/*
 * Initialisation settings for an entity checker: store ID, version, central REST URL, local
 * database connection string, and the date range or SyncAll flag that bounds the check.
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
        public DateTime ToDate { get; set; }
        public bool SyncAll { get; set; }
    }
}
