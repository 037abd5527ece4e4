/*
 * Base for checkers keyed by string IDs. It supplies only the string-key builder and leaves the
 * compare route, table, query and rule file to subclasses.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public abstract class StringEntityChecker : EntityChecker<StringCheckerModel, string, StringBoWorkerData>
    {
        protected override BoBuilder OnGetBoBuilder()
        {
            return new StringBoBuilder();
        }
    }
}
