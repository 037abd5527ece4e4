using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    /// <summary>
    /// The entity for checking a 'guid' type of entities
    /// </summary>
    public abstract class SyncGuidEntityChecker : EntityChecker<Common.Models.SyncGuidCheckerModel, Guid, SyncGuidBoWorkerData>
    {
        /// <summary>
        /// The implementation of OnGetBoBuilder
        /// </summary>
        /// <returns></returns>
        protected override BoBuilder OnGetBoBuilder() { return new SyncguidBoBuilder(); }
    }

}
