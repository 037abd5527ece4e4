/*
 * BoBuilder for worker data keyed by Guid IDs, keeping all inherited query, clone and SelectPush
 * behaviour.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class SyncguidBoBuilder : BoBuilder<SyncGuidBoWorkerData, Guid>
    {
    }
}
