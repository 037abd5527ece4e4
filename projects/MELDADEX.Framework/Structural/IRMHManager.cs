/*
 * Registry contract that maps keys to components, with register, unregister, lookup and
 * containment checks, layered over a manager base parameterized by TArgs.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHManager<Tkey, T, TArgs> : IRMHManager<TArgs> where T : IRMHComponent where TArgs : MELDADEXManagerInitArgument
    {
        void Register(Tkey key, T component);

        void Unregister(Tkey key);

        bool Contains(Tkey key);

        T Get(Tkey key);
    }
}
