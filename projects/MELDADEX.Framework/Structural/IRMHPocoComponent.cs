/*
 * Plain data component that can be copied with Clone.
 */
using System;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHPocoComponent : IRMHComponent, ICloneable
    {
    }
}
