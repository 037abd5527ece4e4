/*
 * Worker data whose collected IDs are Guids; it adds no members.
 */
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public class SyncGuidBoWorkerData : BoWorkerData<Guid>
    {
    }
}
