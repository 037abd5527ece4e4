/*
 * Manager contracts below the keyed registry: an initializable component, and one initialized with
 * a manager init argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHManager : IRMHInitializableComponent
    {
    }

    public interface IRMHManager<TArgs> : IRMHManager, IRMHInitializableComponent<TArgs> where TArgs : MELDADEXManagerInitArgument
    {
    }
}
