using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Communication.Core.Flavors.Requests;
using MELDADEX.Communication.Core.Flavors.Responses;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Processors;
using MELDADEX.Framework.Structural;
using System.IO.Compression;
using System.Net.Http;


namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    /// <summary>
    /// Describes the status of an entity checker
    /// </summary>
    public enum EntityCheckerState
    {
        /// <summary>
        /// Check Missing
        /// </summary>
        CheckMissing = 0,
        /// <summary>
        /// Check Missing Fail
        /// </summary>
        CheckMissingFail,

        /// <summary>
        /// Check Missing Complete
        /// </summary>
        CheckMissingComplete,

        /// <summary>
        /// Synching Data
        /// </summary>
        Synching,

        /// <summary>
        /// Sync Complete
        /// </summary>
        SyncComplete
    }
}
