/*
 * Worker data whose collected IDs are integers; it adds no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public class NumberBoWorkerData : BoWorkerData<int>
    {
    }
}
