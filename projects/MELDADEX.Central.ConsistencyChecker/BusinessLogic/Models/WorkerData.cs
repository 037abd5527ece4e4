/*
 * Declares an empty abstract base class with no members or behavior.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public abstract class WorkerData
    {
    }
}
