/*
 * Worker data whose collected IDs are strings; it adds no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public class StringBoWorkerData : BoWorkerData<string>
    {
    }
}
