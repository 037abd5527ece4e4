/*
 * Declares an empty abstract base class that carries no members.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public abstract class WorkerData
    {
    }
}
