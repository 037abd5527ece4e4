/*
 * Builds batches for string-keyed worker data, quoting each key and doubling inner quotes, e.g.
 * 'x','y'.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using System.Data.SqlClient;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class StringBoBuilder : BoBuilder<StringBoWorkerData, string>
    {
    }
}
