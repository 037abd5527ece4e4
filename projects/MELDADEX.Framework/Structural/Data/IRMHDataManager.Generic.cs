/*
 * Data manager initialized with a manager init argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural.Data
{
    public interface IRMHDataManager<TArgs> : IRMHDataManager, IRMHManager<TArgs> where TArgs : MELDADEXManagerInitArgument
    {
    }
}
