using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;


namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    /// <summary>
    /// The entity for checking a 'string' type of entities
    /// </summary>
    public abstract class StringEntityChecker : EntityChecker<Common.Models.StringCheckerModel, string, StringBoWorkerData>
    {
        /// <summary>
        /// The implementation of OnGetBoBuilder
        /// </summary>
        /// <returns></returns>
        protected override BoBuilder OnGetBoBuilder() { return new StringBoBuilder(); }
    }

}
