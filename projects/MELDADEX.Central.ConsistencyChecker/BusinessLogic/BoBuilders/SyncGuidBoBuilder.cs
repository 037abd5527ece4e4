/*
 * Builds batches for GUID-keyed worker data, quoting each GUID inside the query's IN list.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using System;
using System.Data.SqlClient;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class SyncguidBoBuilder : BoBuilder<SyncGuidBoWorkerData, Guid>
    {
    }
}
