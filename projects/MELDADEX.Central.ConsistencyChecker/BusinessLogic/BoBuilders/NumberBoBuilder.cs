/*
 * Builds batches for int-keyed worker data, joining the IDs unquoted into the IN list, e.g. 7,8,9.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using System.Data.SqlClient;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class NumberBoBuilder : BoBuilder<NumberBoWorkerData, int>
    {
    }
}
