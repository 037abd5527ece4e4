/*
 * BoBuilder for worker data keyed by string IDs, keeping all inherited query, clone and SelectPush
 * behaviour.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Enums;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders
{
    public class StringBoBuilder : BoBuilder<StringBoWorkerData, string>
    {
    }
}
